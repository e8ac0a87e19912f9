/*
 * Shows a stage-clear card for a fixed number of updates. The constructor loads the background and
 * the "ClearStage" sound once. Setting StageNo rearms the screen, and Update plays the clear sound
 * on its first call and counts frames until IsFinished turns true. Draw paints the background with
 * a centered stage label and "CLEAR !" beneath it. The caller sets StageNo before each showing and
 * polls IsFinished to leave the screen.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Ma.Game.LR
{
    /// <summary>
    /// クリア状態を表す画面オブジェクト
    /// </summary>
    public class ClearStageScreen : Microsoft.Xna.Framework.DrawableGameComponent
    {
        /// <summary>
        /// ボーナスステージ判定用のステージ番号
        /// </summary>
        private static int BONUS_STAGE_NO = 101;

        /// <summary>
        /// 表示開始からのウェイト最大カウンタ値
        /// </summary>
        private static int MAX_WAIT_COUNTER = 210;

        /// <summary>
        /// 画面描画用の共有オブジェクト
        /// </summary>
        private SpriteBatch gameSpriteBatch;

        /// <summary>
        /// タイトル表示に使用するテクスチャ
        /// </summary>
        private Texture2D _titleTexture;

        /// <summary>
        /// 表示終了時に True を示すフラグ
        /// </summary>
        public bool IsFinished;

        /// <summary>
        /// ウェイトカウンタ
        /// </summary>
        private int _waitCounter;

        /// <summary>
        /// ステージ番号
        /// </summary>
        private int _stageNo = 1;

        /// <summary>
        /// 指定されたゲームに ClearStageScreen を構築します。
        /// </summary>
        /// <param name="game">このコンポーネントが結合されるゲームです。</param>
        public ClearStageScreen(Microsoft.Xna.Framework.Game game)
            : base(game)
        {
            // The background always comes from the fixed "default" content folder, whatever
            // contents folder the cleared stage itself used.
            _titleTexture = game.Content.Load<Texture2D>(Path.Combine("default", "Background", "ClearStage"));

            GameSound.LoadSound(game, "default", "ClearStage");

            IGraphicsDeviceService graphicsDeviceService = Game.Services.GetService(typeof(IGraphicsDeviceService)) as IGraphicsDeviceService;
            // The sprite batch is built from the graphics device service registered with the game,
            // so this constructor needs that service to exist already.
            gameSpriteBatch = new SpriteBatch(graphicsDeviceService.GraphicsDevice);
        }

        /// <summary>
        /// ステージ番号を設定します。
        /// </summary>
        public int StageNo
        {
            set
            {
                _stageNo = value;

                // Resetting the flag and counter here lets one instance be reused for every
                // cleared stage; without it a second showing would finish at once and never replay
                // the sound.
                IsFinished = false;
                _waitCounter = 0;
            }
        }

        /// <summary>
        /// このコンポーネントに関連付けられているゲーム グラフィック、音、入力、およびその他のリソース
        /// を初期化することが要求されたときにゲームによって呼び出されます。
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// <see cref="DrawableGameComponent"/> クラスの更新処理
        /// </summary>
        /// <param name="gameTime">現在時刻</param>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // A zero counter only happens on the first update after StageNo was set, so the BGM is
            // stopped and the clear sound played once per showing.
            if (_waitCounter == 0)
            {
                GameSound.StopBgm();

                GameSound.PlaySoundEffect("ClearStage");
            }
            _waitCounter++;
            // The comparison is strict and comes after the increment, so IsFinished becomes true
            // on the 211th update after a reset.
            if (MAX_WAIT_COUNTER < _waitCounter)
            {
                IsFinished = true;
            }
        }

        /// <summary>
        /// <see cref="DrawableGameComponent"/> クラスの描画処理. 画面描画時にコール
        /// </summary>
        /// <param name="gameTime">現在時刻</param>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            gameSpriteBatch.Begin();

            Rectangle viewportRect = gameSpriteBatch.GraphicsDevice.PresentationParameters.Bounds;
            // The background texture is stretched over the whole back-buffer bounds.
            gameSpriteBatch.Draw(_titleTexture, viewportRect, Color.White);

            SpriteFont font = Game.Content.Load<SpriteFont>(Path.Combine("default", "sprites", "TitleFont"));
            string s;
            // Stage 101 is labelled as a bonus stage instead of by number.
            if (BONUS_STAGE_NO == _stageNo)
            {
                s = "BONUS STAGE";
            }
            else
            {
                // The number is zero-padded to three digits, so stage 7 reads "STAGE  007".
                s = string.Format("STAGE  {0:d3}", _stageNo);
            }
            // 中央寄せ座標を求める
            Vector2 size = font.MeasureString(s);
            // 影付き文字
            gameSpriteBatch.DrawString(font, s, new Vector2((viewportRect.Width - size.X) / 2.0f + 1, viewportRect.Height / 2.0f + 1), Color.Black);
            // Each string is drawn twice: first a black copy shifted one pixel right and down,
            // then the light copy on top, which gives a drop shadow. The label's top edge sits at
            // half the screen height.
            gameSpriteBatch.DrawString(font, s, new Vector2((viewportRect.Width - size.X) / 2.0f, viewportRect.Height / 2.0f), Color.GhostWhite);

            // CLEAR 文字列
            string clearString = "CLEAR !";
            size = font.MeasureString(clearString);
            // "CLEAR !" is centered the same way and placed one of its own measured line heights
            // below the stage label.
            gameSpriteBatch.DrawString(font, clearString, new Vector2((viewportRect.Width - size.X) / 2.0f + 1, viewportRect.Height / 2.0f + size.Y + 1), Color.Black);
            gameSpriteBatch.DrawString(font, clearString, new Vector2((viewportRect.Width - size.X) / 2.0f, viewportRect.Height / 2.0f + size.Y), Color.GhostWhite);

            gameSpriteBatch.End();
        }
    }
}
