/*
 * Shows the stage-start screen: a stretched background, the stage title and the remaining runner
 * count, while the StartingStage effect plays. Each Update reads the keyboard and pad one and
 * steps the stage number with A and S (X and Y on the pad). It also counts frames until the screen
 * finishes on its own. Stepping enters a selection mode that holds the screen until Space or Start
 * is pressed. Escape or Back, pressed after both have been released, finishes the screen as
 * canceled, and setting StageNo resets the flags and the wait counter for another showing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.IO;

namespace Ma.Game.LR {
    /// <summary>
    /// スタートステージ画面クラス
    /// 
    /// クリア時、ランナー死亡時の GetReady 画面より流用した形となっており、
    /// ステージ選択中のテキスト表示色が GetReady 画面表示色より変更されている以外は
    /// GetReady 画面と挙動は変わりません。
    /// 
    /// ただし、GetReady 画面表示中は近くのステージ番号を選択できます。
    /// 
    /// 【制限】
    /// 選択できるステージ番号に制限をつけたいのであれば、StageNo プロパティ
    /// の　setアクセサリ　を呼び出すコードを  _stageNo++;～setアクセサリ　部分の間に
    /// 追加してください。
    /// 
    /// </summary>
    public class StartingStageScreen: DrawableGameComponent
    {
        static int MAX_STAGE_NO = 100;
        /// <summary>
        /// This value is kept above MAX_STAGE_NO so the StageNo setter can tell it apart; the A and
        /// S keys never reach it, and stepping up from it wraps to 1.
        /// </summary>
        static int BONUS_STAGE_NO = 101;    // ステージ最大値より大きい値にしなければいけない
        /// <summary>
        /// While a step key stays held, one step happens every 15 updates; releasing all four step
        /// inputs clears the counter, so the next press steps at once.
        /// </summary>
        static int MAX_INVALID_KEY_PRESS_COUNTER = 15;
        /// <summary>
        /// The wait counter rises once per Update, so the screen finishes by itself on the 226th
        /// update after a reset unless a stage is being selected.
        /// </summary>
        static int MAX_WAIT_COUNTER = 225;

        SpriteBatch gameSpriteBatch;
        Texture2D _titleTexture;
        int _stageNo = 1;     // 本画面表示時点での次のステージＮｏ
        public bool IsFinished = false;
        /// <summary>
        /// Only Escape or Back sets this, together with IsFinished; a finish by waiting leaves it
        /// false.
        /// </summary>
        public bool IsCanceled = false;   // 押下によるキャンセルか、終了までの待機時間によるキャンセル表現用
        bool _isSelectingStage = false;   // ステージＮｏを選択中か
        int _waitCounter = 0;
        int _invalidKeyPressCounter = 0;

        // 残りランナー情報
        int _leftRunner = 0;

        /// <summary>
        /// Becomes true once Escape and Back are both up, so a press already held when the screen
        /// is reset does not cancel it.
        /// </summary>
        protected bool _prevEscapeUpped = false;

        public StartingStageScreen(Microsoft.Xna.Framework.Game game)
            : base(game)
        {
            // The background is loaded here, and the StartingStage effect is cached in GameSound
            // ready for the first Update to play it.
            _titleTexture = this.Game.Content.Load<Texture2D>(Path.Combine("default", "Background", "StartingStage"));

            //【メモ】
            //スタート面連係中や、次の面に行く際の音楽は～StopBgm ～PlaySoundEffect の
            //対となる　呼び出し部分でロード・再生してしまっているため、このクラス内でロードはしていません。
            // ↓効果音はロードしておく
            GameSound.LoadSound(Game, "default", "StartingStage");

            // Spritebatch の初期化
            IGraphicsDeviceService graphicsService =
                Game.Services.GetService(typeof(IGraphicsDeviceService)) as IGraphicsDeviceService;
            gameSpriteBatch = new SpriteBatch(graphicsService.GraphicsDevice);
        }

        /// <summary>
        /// 本画面表示時のステージＮｏ
        /// </summary>
        public int StageNo
        {
            get
            {
                return _stageNo;
            }
            set
            {
                _stageNo = value;
                // Above MAX_STAGE_NO only BONUS_STAGE_NO survives: 101 is kept and 102 becomes 1.
                // Values below 1 are not corrected.
                if (MAX_STAGE_NO < _stageNo
                    && BONUS_STAGE_NO != _stageNo)
                {
                    _stageNo = 1;
                }

                // The key-repeat counter is left as it is.
                IsFinished = false;
                IsCanceled = false;
                _isSelectingStage = false;
                _waitCounter = 0;
                _prevEscapeUpped = false;
            }
        }   // StageNo

        /// <summary>
        /// 残りランナー数プロパティ
        /// </summary>
        public int LeftRunner
        {
            set
            {
                // Write-only; Draw shows the stored value.
                _leftRunner = value;
            }
        }   // LeftRunner

        /// <summary>
        /// Initialize
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

        }   // Initialize

        /// <summary>
        /// Update
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            KeyboardState ks = Keyboard.GetState();
            GamePadState gs = GamePad.GetState(PlayerIndex.One);
            // Holding any of the four step inputs counts the repeat counter down by one per
            // update; releasing all of them clears it to 0.
            if (!ks.IsKeyDown(Keys.A) && !ks.IsKeyDown(Keys.S)
                && gs.IsButtonUp(Buttons.X) && gs.IsButtonUp(Buttons.Y))
            {
                _invalidKeyPressCounter = 0;
            }
            else
            {
                _invalidKeyPressCounter--;
            }

            // ステージ番号UP
            if (ks.IsKeyDown(Keys.S) || gs.IsButtonDown(Buttons.Y))
            {
                if (_invalidKeyPressCounter <= 0)
                {
                    _isSelectingStage = true;

                    // Each step stops any song and marks selection mode.
                    GameSound.StopBgm();

                    _stageNo++;
                    // 100 wraps to 1; stepping up from BONUS_STAGE_NO gives 102, which also wraps
                    // to 1.
                    if (MAX_STAGE_NO < _stageNo)
                    {
                        _stageNo = 1;
                    }

                    _invalidKeyPressCounter = MAX_INVALID_KEY_PRESS_COUNTER;
                }
            }   // ステージ番号UP

            // ステージ番号down
            if (ks.IsKeyDown(Keys.A) || gs.IsButtonDown(Buttons.X))
            {
                if (_invalidKeyPressCounter <= 0)
                {
                    _isSelectingStage = true;

                    GameSound.StopBgm();

                    // Going down, 1 wraps to MAX_STAGE_NO, and BONUS_STAGE_NO steps to 100.
                    _stageNo--;
                    if (_stageNo < 1)
                    {
                        _stageNo = MAX_STAGE_NO;
                    }

                    _invalidKeyPressCounter = MAX_INVALID_KEY_PRESS_COUNTER;
                }
            }   // ステージ番号down

            // ステージ選択中にスタート押下
            if (_isSelectingStage)
            {
                // action button
                if (ks.IsKeyDown(Keys.Space) || gs.IsButtonDown(Buttons.Start))
                {
                    // Leaving selection does not reset the wait counter, which kept counting, so
                    // the screen finishes in this same update once more than 225 updates have
                    // passed since the reset.
                    _isSelectingStage = false;
                }
            }   // ステージ選択中にスタート押下

            // ESC または、バックボタンを一度離して、押下されたら終了
            if (ks.IsKeyUp(Keys.Escape) && gs.IsButtonUp(Buttons.Back))
            {
                _prevEscapeUpped = true;
            }

            if (_prevEscapeUpped)
            {
                if (ks.IsKeyDown(Keys.Escape) || gs.IsButtonDown(Buttons.Back))
                {
                    IsCanceled = true;
                    IsFinished = true;

                    // Cancel stops the tracked start sound.
                    GameSound.StopSoundEffect();
                }
            }

            // 通過時の効果音はスタートステージ画面の生成時に
            // ロードしてスタート時に開始する。
            if (_waitCounter == 0)
            {
                // Only the first update after a reset starts the sound; it is played with mustStop
                // so the cancel and finish paths can stop it.
                GameSound.StopBgm();
                GameSound.PlaySoundEffect("StartingStage", true);
            }

            _waitCounter++;
            if (!_isSelectingStage && MAX_WAIT_COUNTER < _waitCounter)
            {
                // IsFinished stays true on later updates; only the StageNo setter clears it.
                IsFinished = true;
                GameSound.StopSoundEffect();
            }
        }   // Update

        /// <summary>
        /// Draw
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            gameSpriteBatch.Begin();

            // The background is stretched to the back buffer's bounds, and the text is centred
            // horizontally within them.
            Rectangle bounds = this.gameSpriteBatch.GraphicsDevice.PresentationParameters.Bounds;

            gameSpriteBatch.Draw(_titleTexture, bounds, Color.White);

            // The font is requested from the content manager on every Draw.
            SpriteFont font = Game.Content.Load<SpriteFont>(Path.Combine("default", "sprites", "TitleFont"));
            Vector2 textSize;
            string startText;

            // ステージタイトル
            if (BONUS_STAGE_NO != _stageNo)
            {
                // {0:d3} pads to three digits, so 7 draws as STAGE  007.
                startText = String.Format("STAGE  {0:d3}", _stageNo);
                textSize = font.MeasureString(startText);
                // 黒は背景としてテキスト一字下右に1ドットずらす
                gameSpriteBatch.DrawString(font, startText, new Vector2((bounds.Width - textSize.X) / 2 + 1, bounds.Height / 2f + 1), Color.Black);

                // Fuchsia marks selection mode; the text's top edge sits at mid-height, and it is
                // drawn after its black copy so it lies on top.
                gameSpriteBatch.DrawString(
                    font,
                    startText,
                    new Vector2((bounds.Width - textSize.X) / 2, bounds.Height / 2f),
                    _isSelectingStage ? Color.Fuchsia : Color.GhostWhite);
            }
            else
            {
                startText = "BONUS STAGE";
                textSize = font.MeasureString(startText);
                // 黒は背景としてテキスト一字下右に1ドットずらす
                gameSpriteBatch.DrawString(font, startText, new Vector2((bounds.Width - textSize.X) / 2 + 1, bounds.Height / 2f + 1), Color.Black);

                gameSpriteBatch.DrawString(
                    font,
                    startText,
                    new Vector2((bounds.Width - textSize.X) / 2, bounds.Height / 2f),
                    _isSelectingStage ? Color.Fuchsia : Color.GhostWhite);
            }   // ステージタイトル

            // 残りランナー情報
            string strLeftRunner = string.Format("LEFT {0}", _leftRunner);
            // The runner count sits one text height below the title, using its own measured
            // height.
            textSize = font.MeasureString(strLeftRunner);
            // 黒は背景としてテキスト一字下右に1ドットずらす
            gameSpriteBatch.DrawString(font, strLeftRunner, new Vector2((bounds.Width - textSize.X) / 2 + 1, bounds.Height / 2f + textSize.Y + 1), Color.Black);

            // 通常は白字だが、
            // ステージ選択中に変更
            gameSpriteBatch.DrawString(
                font,
                strLeftRunner,
                new Vector2((bounds.Width - textSize.X) / 2, bounds.Height / 2f + textSize.Y),
                _isSelectingStage ? Color.Fuchsia : Color.GhostWhite);
            // 残りランナー情報

            gameSpriteBatch.End();

        }   // Draw

    }   // クラス定義
}
