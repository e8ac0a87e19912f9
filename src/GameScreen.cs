/*
 * Runs one stage of play. LoadStageMap parses a stage from stagemap.xml, or from a built-in map,
 * into a BlockMap, spawns the runner and robots, and backs up the terrain; StartStage wraps that
 * with the background music. Each Update moves the runner, then every robot toward it, checks
 * whether gold remains, opens the escape once it is gone, and detects capture, being trapped in
 * brick, clearing and giving up, reporting the outcome through Status. Draw scrolls to follow the
 * runner and layers terrain, items, melting holes, robots, runner and restoring holes. The map's
 * backup copy is consulted throughout to see the original terrain beneath temporary changes.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Ma.Game.Action.Logic;
using System.Xml;
using Ma.Game.Action.Logic.LodeRunner;
using System.Diagnostics;

namespace Ma.Game.LR
{
    /// <summary>
    /// ゲームプレイ中を表す画面オブジェクト
    /// </summary>
    public class GameScreen : Microsoft.Xna.Framework.DrawableGameComponent
    {
        /// <summary> プレイの状況</summary>
        public enum PlayStatus
        {
            /// <summary>
            /// Playing holds while the stage runs; Update switches to one of the other values, and
            /// the owner reads Status to move on.
            /// </summary>
            Playing = 0,    //!< 0: プレイ中
            Out = 1,        //!< 1: ロボットに捕まった
            Clear = 2,      //!< 2: クリア条件を満足した
            Giveup = 3,     //!< 3: ギブアップ
        }

        /// <summary> 出ちゃった時の演出=はやく終わらせたいとき小さい値 </summary>
        protected static int MAX_OUT_ANIMATION_COUNTER = 70;


        private SpriteBatch gameSpriteBatch;

        /// <summary>
        /// ブロック画像テクスチャ
        /// </summary>
        private Texture2D _blocksTexture;

        /// <summary>
        /// ブロック溶解画像テクスチャ
        /// </summary>
        private Texture2D _blockMeltingTexture;

        /// <summary>
        /// ブロック復元画像テクスチャ
        /// </summary>
        private Texture2D _blockRestoringTexture;

        /// <summary>
        /// アイテム画像テクスチャ
        /// </summary>
        private Texture2D _itemsTexture;

        /// <summary>
        /// コンテンツルートフォルダ名を保有する文字列
        /// </summary>
        private string _contentsRoot = "";

        /// <summary>
        /// コンテンツルートフォルダ名を保有するプロパティ
        /// </summary>
        protected string ContentsRoot
        {
            get
            {
                return _contentsRoot;
            }
            set
            {
                // Assets reload only when the folder name changes, so consecutive stages sharing a
                // folder reuse what is loaded; the initial empty name forces a load for the first
                // stage.
                if (value != _contentsRoot)
                {
                    // コンテンツルートフォルダが変更になったら、画像読み込みし直ししておく
                    _blocksTexture = Game.Content.Load<Texture2D>(Path.Combine(value, "Sprites", "Blocks"));
                    _blockMeltingTexture = Game.Content.Load<Texture2D>(Path.Combine(value, "Sprites", "BlockMelting"));
                    _blockRestoringTexture = Game.Content.Load<Texture2D>(Path.Combine(value, "Sprites", "BlockRestoring"));
                    _itemsTexture = Game.Content.Load<Texture2D>(Path.Combine(value, "Sprites", "Items"));

                    GameSound.LoadSound(Game, value, "Dig");
                    GameSound.LoadSound(Game, value, "GotGold");
                    GameSound.LoadSound(Game, value, "GotItem");
                    GameSound.LoadSound(Game, value, "Out");
                    GameSound.LoadSound(Game, value, "EscapeStart");
                    // The normal-stage BGM also comes from the stage's folder, which is why
                    // StartStage plays it only after LoadStageMap has set ContentsRoot.
                    GameSound.LoadBgm(Game, value, "Stage_Normal");
                }

                _contentsRoot = value;
            }
        }

        /// <summary>
        /// ステージマップ
        /// </summary>
        private BlockMap<Block> _stageMap;

        /// <summary>
        /// ロボットリスト
        /// </summary>
        private List<RobotCharacter> _robots;

        /// <summary>
        /// ランナー（プレイヤー）
        /// </summary>
        private RunnerCharacter _runner;

        /// <summary>
        /// プレイの状況
        /// </summary>
        public PlayStatus Status;

        /// <summary>
        /// 出ちゃった時の演出=開始から数えたカウンタ値
        /// </summary>
        protected int _outAnimationCounter;

        /// <summary>
        /// 出ちゃった時の演出中を示すフラグ
        /// </summary>
        protected bool _isOut;

        /// <summary>
        /// テクスチャの左上のオフセット
        /// </summary>
        private Vector2 _origin = new Vector2(0.0f, 0.0f);

        /// <summary>
        /// 指定されたゲームに GameScreen を構築します。
        /// </summary>
        /// <param name="game">このコンポーネントが結合されるゲームです。</param>
        public GameScreen(Microsoft.Xna.Framework.Game game)
            : base(game)
        {
            IGraphicsDeviceService graphicsDeviceService = Game.Services.GetService(typeof(IGraphicsDeviceService)) as IGraphicsDeviceService;
            gameSpriteBatch = new SpriteBatch(graphicsDeviceService.GraphicsDevice);

            // ロボットリストを構築
            _robots = new List<RobotCharacter>();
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
        /// ゲームのスタート処理
        /// </summary>
        public void StartStage(int stageNo = 1)
        {
            GameSound.StopBgm();

            // ステージのロードを行う
            LoadStageMap(stageNo);

            GameSound.PlayBgm("Stage_Normal");
        }

        protected void LoadStageMap(int stageNo)
        {
            // The previous stage's map, runner and robots are discarded so nothing from it
            // survives into the new map.
            _stageMap = null;

            _runner = null;

            _robots.Clear();

            // XMLファイルを参照してステージマップをロード
            XmlDocument xd = new XmlDocument();
            // With a null resolver the loader does not fetch external resources referenced by the
            // file.
            xd.XmlResolver = null;

            XmlNode n;
            try
            {
                xd.Load(@"stagemap.xml");
                // Selects the map element whose stage attribute equals stageNo; if none matches, n
                // is null and the built-in map is used.
                n = xd.SelectSingleNode(string.Format("maGame/staticData/stageMaps/map[@stage='{0}']", stageNo));
            }
            catch (Exception e)
            {
                // A load failure writes the exception to ErrorLog.txt, opens it in Notepad, and
                // falls through to the built-in map so play can continue.
                File.WriteAllText(@"ErrorLog.txt", "*** TanTanTanTan Error ***\r\nUnable to load stage map.\r\n\r\n" + e.ToString());
                Process.Start("notepad", @"ErrorLog.txt");
                n = null;
            }

            string mstr;
            if (n == null)
            {
                // ステージマップが見つからない場合は既定のマップを使用する
                mstr = "2000000000000000000000000000062" + "\n"
                     + "2000000000000000000000000000962" + "\n"
                     + "2001100100111000000000000000222" + "\n"
                     + "2001010101000100000000000000002" + "\n"
                     + "2001010101000100000000000000002" + "\n"
                     + "2001001100111000000000000000002" + "\n"
                     + "2000000000000000000000000000002" + "\n"
                     + "2001111000111001111100111001002" + "\n"
                     + "2001000101000100010001000101002" + "\n"
                     + "2001000101111100010001111100002" + "\n"
                     + "2001111001000100010001000101002" + "\n"
                     + "2000000000000000000000000000002" + "\n"
                     + "2000000000000000000000000000002" + "\n"
                     + "2212121212121212121212121212522";
                // The built-in map always uses the "default" contents folder.
                ContentsRoot = "default";   
            }
            else
            {
                mstr = n.InnerText;
                // A map may name its own contents folder in a "contents" attribute; without one,
                // "default" is used.
                XmlAttribute xa = n.Attributes["contents"];
                if (xa != null)
                {
                    ContentsRoot = xa.Value;
                }
                else
                {
                    ContentsRoot = "default";
                }
            }

            // マップデータの前後の \n を取り除いて、\n で配列化
            string[] rows = mstr.Trim().Split('\n');
            int y, sizeY;
            int x, sizeX;
            // Rows come from splitting on newlines and each row is trimmed, so surrounding blank
            // lines and carriage returns drop out; e.g. "20\r\n21" yields rows "20" and "21".
            sizeY = rows.Length;
            for (y = 0; y < sizeY; y++)
            {
                // 改行コードを取り除いて１文字づつ配列化したそれぞれを処理する
                string row = rows[y].Trim();
                sizeX = row.Length;

                // The map is sized from the first row; extra cells in longer rows are dropped by
                // the bounds-checked setters, and cells missing from shorter rows keep their
                // default value.
                if (_stageMap == null)
                    _stageMap = new BlockMap<Block>(sizeX, sizeY);

                for (x = 0; x < sizeX; x++)
                {
                    int i = 0;
                    string s = row.Substring(x, 1);

                            // Each cell first clears its item. A digit then gives the block value
                            // directly, while the letter and symbol codes place an item on a block
                            // of value 0.
                            _stageMap.SetItem(x, y, Block.Blank);
                            if (char.IsNumber(s, 0))
                            {
                                int.TryParse(s, out i);
                            }
                            else
                            {
                                switch (s)
                                {
                                    case "X":
                                        _stageMap.SetItem(x, y, Block.AllBricDigger);
                                        i = 0;
                                        break;
                                    case "=":
                                        _stageMap.SetItem(x, y, Block.RunnerRunningSpeedUp);
                                        i = 0;
                                        break;
                                    case ":":
                                        _stageMap.SetItem(x, y, Block.RunnerDigSpeedUp);
                                        i = 0;
                                        break;
                                    case "@":
                                        _stageMap.SetItem(x, y, Block.RobotSpeedDown);
                                        i = 0;
                                        break;
                                    default:
                                        i = 7;  // 不明なブロックは WALL に入れ替えておく
                                        break;
                                }
                            }
                            
                    // The parsed number is cast straight to Block, so each digit has to match a
                    // Block value.
                    _stageMap[x, y] = (Block)i;

                    if (Block.Runner == _stageMap[x, y])
                    {
                        // Only the first runner marker creates the runner; any later markers just
                        // become blank cells.
                        if (_runner == null)
                        {
                            _runner = new RunnerCharacter(0, 0, new RunnerAlgorithm(_stageMap),  Game.Content.Load<Texture2D>(Path.Combine(ContentsRoot, "Sprites", "Runner")));
                            // The runner is constructed at (0, 0) and then moved to its cell
                            // through the position fields.
                            _runner.Position.X = x;
                            _runner.Position.Y = y;
                        }
                        // Character markers are blanked from the terrain, so the backup taken
                        // after parsing holds terrain only.
                        _stageMap[x, y] = Block.Blank;
                    }
                    else if (Block.Robot == _stageMap[x, y])
                    {
                        LodeRunnerRobotAlgorithm robotAlgorithm = new LodeRunnerRobotAlgorithm(_stageMap);

                        // Every robot starts with the same speed, 0.0625, passed to SetSpeed.
                        robotAlgorithm.SetSpeed(0.0625);

                        _robots.Add(new RobotCharacter(x, y, robotAlgorithm, Game.Content.Load<Texture2D>(Path.Combine(ContentsRoot, "Sprites", "Robot"))));
                        
                        _stageMap[x, y] = Block.Blank;
                    }
                }
            }
            // The backup records the stage's starting terrain; RestoreBlock later copies cells
            // back from it, for example to refill dug holes.
            _stageMap.Backup();

            // A map without a runner marker still gets a runner, placed at cell (1, 0).
            if (_runner == null)
            {
                _runner = new RunnerCharacter(0, 0, new RunnerAlgorithm(_stageMap), Game.Content.Load<Texture2D>(Path.Combine(ContentsRoot, "Sprites", "Runner")));
                _runner.Position.X = 1;
                _runner.Position.Y = 0;
            }

            Status = PlayStatus.Playing;

            _isOut = false;
            _outAnimationCounter = 0;
            
            // スクロール原点を初期化する
            _origin.X = 0.0f;
            // The scroll origin is reset so each new stage is first drawn from the top-left
            // corner.
            _origin.Y = 0.0f;
         }


        /// <summary>
        /// <see cref="DrawableGameComponent"/> クラスの更新処理
        /// </summary>
        /// <param name="gameTime">現在時刻</param>
        public override void Update(GameTime gameTime)
        {
            // エスケープできない状態（ゴールドが残っている、またはロボットが持っている）
            bool isEscapeFailed = false;

            // エスケープ始まった場面
            bool isEscapingStarted = _runner.IsEscapingStarted;

            // While the capture animation runs nothing else moves; the early return also skips the
            // give-up check and base.Update.
            if (_isOut)
            {
                _outAnimationCounter++;

                // Pattern 40 is forced every frame so the runner keeps that graphic during the
                // animation.
                _runner.ChrNo = 40;

                // With the limit of 70, Status becomes Out on the 71st update after capture.
                if (MAX_OUT_ANIMATION_COUNTER < _outAnimationCounter)
                {
                    Status = PlayStatus.Out;
                }

                return;
            }
            // ランナーを 1 ステップ動かす
            _runner.Move();

            // ランナーのいる場所にスピードダウンアイテムがあればスピードを落とす
            Block blockAtRunner = _stageMap.GetItem((int)Math.Round(_runner.Position.X), (int)Math.Round(_runner.Position.Y));
            // The item lookup uses the runner's rounded cell, e.g. a position of 4.6 reads cell 5.
            bool speedDown = Block.RobotSpeedDown == blockAtRunner;
            if(speedDown)
                _stageMap.SetItem((int)Math.Round(_runner.Position.X), (int)Math.Round(_runner.Position.Y), Block.Blank);   // スピードダウンアイテムを削除


            foreach (RobotCharacter robot in _robots)
            {
                // Picking up the item calls DownSpeed once on every robot in the same frame,
                // before each one moves.
                if(speedDown)
                    robot.DownSpeed();

                // 追跡するキャラクタをランナーにセットする
                robot.MoveTo(_runner.Position);

                // ロボットを移動させる
                robot.Move();

                // ロボットがゴールドを持っているか判定する
                isEscapeFailed |= robot.HasGold;
            }

            // エスケープ可能を判定する
            Block b;
            // The gold scan reads the backed-up terrain at every cell: RestoreBlock swaps the
            // original value in, it is compared with Gold, and the current value saved in b is
            // written back, leaving the live map as it was.
            for (int y = 0; y < _stageMap.YLength; y++)
            {
                for (int x = 0; x < _stageMap.XLength; x++)
                {
                    b = _stageMap[x, y];

                    _stageMap.RestoreBlock(x, y);

                    // ゴールドブロックが残っているか
                    isEscapeFailed |= Block.Gold == _stageMap[x, y];
                    
                    _stageMap[x, y] = b;

                }
            }

            // isEscapingStarted was read before the runner moved, and the flag is set at the end
            // of this block, so it runs in the first update where no gold is left on the map and
            // no robot carries any.
            if (!isEscapeFailed && !isEscapingStarted)
            {
                // 掘られた穴を修復し、隠しエキストラはしご段を常設のはしごに置き換える
                for (int y = 0; y < _stageMap.YLength; y++)
                {
                    for (int x = 0; x < _stageMap.XLength; x++)
                    {
                        b = _stageMap[x, y];

                        // Here the restored value is kept, so every hole dug so far is refilled
                        // from the backup.
                        _stageMap.RestoreBlock(x, y);

                        if (Block.ExtraLadder == _stageMap[x, y])
                        {
                            // Hidden extra ladders become ladders in both the live map and the
                            // backup, so later restores keep them.
                            _stageMap.SetBlockPermanently(x, y, Block.Ladder);
                        }

                        // ランナーとロボットの位置情報はマップに戻しておく
                        if (Block.Robot == b || Block.Runner == b)
                            _stageMap[x, y] = b;

                    }
                }


                GameSound.PlaySoundEffect("EscapeStart");

                _runner.IsEscapingStarted = true;
            }

            // ランナーの位置にロボットが被っていないか判定する
            bool robotIsIn = false;
            // Both boxes are shrunk by 0.2 per side, with 0.3 for the robot's top, before an
            // overlap test; e.g. runner X 3.0 and robot X 3.5 overlap horizontally because 3.2 <
            // 4.3 and 3.7 < 3.8.
            double r = 20.0d / 100.0d;	// ロボットのサイズは 認識の都合で 小さくしておく
            double h = 30.0d / 100.0d;
            foreach (RobotCharacter robot in _robots)
            {
                robotIsIn |= (_runner.Position.X + r < robot.Position.X + 1 - r) && (robot.Position.X + r < _runner.Position.X + 1 - r)
                             && (_runner.Position.Y + r < robot.Position.Y + 1 - r) && (robot.Position.Y + h < _runner.Position.Y + 1 - r);
            }

            // ランナーの位置にブロックがあるかを判定する
            bool isInBlock = false;
            // Trap detection uses the rounded cell and compares its original terrain with Bric,
            // using the same swap-and-restore pattern as the gold scan.
            int runnerX = (int)Math.Round(_runner.Position.X), runnerY = (int)Math.Round(_runner.Position.Y);
            b = _stageMap[runnerX, runnerY];
            _stageMap.RestoreBlock(runnerX, runnerY);
            isInBlock = Block.Bric == _stageMap[runnerX, runnerY];
            // Leaving the map to the left, right or below also counts as trapped, but a negative Y
            // does not, since that is how the runner exits once the escape is open.
            isInBlock |= runnerX < 0 || _stageMap.XLength <= runnerX || runnerY >= _stageMap.YLength;
            _stageMap[runnerX, runnerY] = b;

            if (robotIsIn || isInBlock)
            {
                GameSound.StopBgm();

                GameSound.PlaySoundEffect("Out");
                _isOut = true;

                // After capture, the runner's cell keeps its backed-up terrain.
                _stageMap.RestoreBlock(runnerX, runnerY);
            }

            // ゴールしたら次ステージなのでフラグを立てておく
            if (runnerY < 0 && _runner.IsEscapingStarted)
            {
                // Clearing needs the runner above the top row after the escape has opened.
                Status = PlayStatus.Clear;
            }

            // ゲームをやめる
            if(Keyboard.GetState().IsKeyDown(Keys.Escape)
                || GamePad.GetState(PlayerIndex.One).IsButtonDown(Buttons.Back))
            {
                // Either the keyboard Escape key or player one's Back button gives up; this check
                // comes after Clear, so pressing it in the frame the runner exits yields Giveup.
                Status = PlayStatus.Giveup;
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// <see cref="DrawableGameComponent"/> クラスの描画処理. 画面描画時にコール
        /// </summary>
        /// <param name="gameTime">現在時刻</param>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            //ステージマップを描く
            double screenXSize;
            double screenYSize;

            Rectangle viewportRect = gameSpriteBatch.GraphicsDevice.PresentationParameters.Bounds;

            // Horizontal scrolling happens only when the map, at 32 pixels per cell, is wider than
            // the viewport.
            if (viewportRect.Width < _stageMap.XLength * 32)
            {
                screenXSize = (int)(_runner.Position.X * 32 - _origin.X);
                // Within 160 pixels of the left edge, the origin moves so the runner sits five
                // cells from the left, never below 0. Beyond width minus 192, it moves so the
                // runner's right edge sits five cells from the right, never past the map end. E.g.
                // width 800, origin 0, runner X 30: 960 > 608, so origin becomes the smaller of
                // 352 and map width minus 800.
                if (screenXSize < 160)
                {
                    _origin.X = Math.Max((float)(((_runner.Position.X) - 5.0d) * 32), 0.0f);
                }
                else if ((viewportRect.Width - 192) < screenXSize)
                {
                    _origin.X = Math.Min((float)(((_runner.Position.X) + 5.0d + 1.0d) * 32.0d - viewportRect.Width), (float)(_stageMap.XLength * 32 - viewportRect.Width));
                }
            }

            if (viewportRect.Height < _stageMap.YLength * 32)
            {
                screenYSize = (int)(_runner.Position.Y * 32 - _origin.Y);
                // The vertical axis uses the same margins and clamps as the horizontal one.
                if (screenYSize < 160)
                {
                    _origin.Y = Math.Max((float)(((_runner.Position.Y) - 5.0d) * 32), 0);
                }
                else if ((viewportRect.Height - 192) < screenYSize)
                {
                    _origin.Y = Math.Min((float)(((_runner.Position.Y) + 5.0d + 1.0d) * 32 - viewportRect.Height), (float)(_stageMap.YLength * 32 - viewportRect.Height));
                }
            }

            gameSpriteBatch.Begin();

            Rectangle rect = new Rectangle();
            rect.Height = 32;
            rect.Width =  32;

            // ブロック画像を切り出し（ブロック描画用）

            Rectangle[] bRecs = new Rectangle[_blocksTexture.Width / 36];
            // Sprite sheets are laid out in 40-pixel columns, with each 32-pixel tile 4 pixels in;
            // the frame count is the texture width divided by 36.
            for (int k = 0; k < bRecs.Length; k++)
            {
                bRecs[k].Y = 0;
                bRecs[k].X = k * 40 + 4;
                bRecs[k].Width = 32;
                bRecs[k].Height = 32;
            }

            // アイテム画像を切り出し
            Rectangle[] itemRecs = new Rectangle[_itemsTexture.Width / 36];
            for (int k = 0; k < itemRecs.Length; k++)
            {
                itemRecs[k].Y = 0;
                itemRecs[k].X = k * 40 + 4;
                itemRecs[k].Width = 32;
                itemRecs[k].Height = 32;
            }

            //// ステージマップを描く
            try
            {
                Block b, item;
                int itemNo;
                for (int y = 0; y < _stageMap.YLength; y++)
                {
                    for (int x = 0; x < _stageMap.XLength; x++)
                    {
                        b = _stageMap[x, y];

                        // ランナー・ロボットの位置には元のブロックを描く
                        if (Block.Runner == b)
                        {
                            // Runner and robot markers are swapped for the backed-up terrain to
                            // pick the tile to draw, then written back so the map is unchanged.
                            _stageMap.RestoreBlock(x, y);
                            b = _stageMap[x, y];
                            _stageMap[x, y] = Block.Runner;
                        }
                        if (Block.Robot == b)
                        {
                            _stageMap.RestoreBlock(x, y);
                            b = _stageMap[x, y];
                            _stageMap[x, y] = Block.Robot;
                        }

                        rect.X = x * 32;
                        rect.Y = y * 32;
                        
                        // The block value indexes the tile frame directly, and the same _origin
                        // passed to every Draw call shifts all layers together for scrolling.
                        gameSpriteBatch.Draw(_blocksTexture, rect, bRecs[(int)b], Color.White, 0, _origin, SpriteEffects.None, 0);

                        item = _stageMap.GetItem(x, y);
                        
                        // Item values are offsets from AllBricDigger; anything below it gives a
                        // negative index, and no item is drawn.
                        itemNo = item - Block.AllBricDigger;
                        if (0 <= itemNo)
                        gameSpriteBatch.Draw(_itemsTexture, rect, itemRecs[itemNo], Color.White, 0, _origin, SpriteEffects.None, 0);
                    }
                }

            }
            catch
            {
            }

            // 溶解アニメーションブロック表示
            Rectangle frameRect = new Rectangle(0, 0, 32, 32);

            // ブロック溶解アニメーション
            {

                foreach (MeltingBlockInfo info in _runner.GetMeltingBlocks())
                {
                    // Only holes still melting, with a counter below 1, are drawn. The counter
                    // picks one of 16 frames 32 pixels wide, e.g. 0.5 gives frame 8 at X 256.
                    if (info.MeltingCounter < 1.0)
                    {
                        frameRect.X = (int)(info.MeltingCounter * 16) * 32;

                        rect.X = info.X * 32;
                        rect.Y = info.Y * 32;

                        gameSpriteBatch.Draw(_blockMeltingTexture, rect, frameRect, Color.White, 0, _origin, SpriteEffects.None, 0);
                    }
                }
            }

            // ロボット描画用レイヤー
            // エスケープ終了間際のロボットは左右に揺らして描く
            {
                double robotEscCounter;
                // ロボット画像生成

                // 開始過渡時間相当
                double TRANSIENT = 0.8;	// 0 ～ 1.0 の少数
                foreach (RobotCharacter robot in _robots)
                {

                    rect.X = (int)(robot.Position.X * 32);
                    rect.Y = (int)(robot.Position.Y * 32);
                    
                    robotEscCounter = robot.GetEscapingCounter();

                    // In the last 20% of a robot's escape counter, the robot is shifted 3 pixels
                    // right or left, alternating four times; e.g. a counter of 0.85 gives f = 1.0,
                    // a shift of +3.
                    if (TRANSIENT < robotEscCounter && robotEscCounter < 1)
                    {
                        double f = ((robotEscCounter - TRANSIENT) / (1.0 - TRANSIENT)) * 4;	// 変速する方が見栄えが良い為４倍
                        if (f <= 1.0)
                        {
                            rect.X += 3;
                        }
                        else if (f <= 2.0)
                        {
                            rect.X -= 3;
                        }
                        else if (f <= 3.0)
                        {
                            rect.X += 3;
                        }
                        else if (f <= 4.0)
                        {
                            rect.X -= 3;
                        }
                    }

                    gameSpriteBatch.Draw(robot.Texture, rect, robot.Rect, Color.White, 0, _origin, SpriteEffects.None, 0);
                }

                // ランナー画像生成
                rect.X = (int)(_runner.Position.X * 32);
                rect.Y = (int)(_runner.Position.Y * 32);

                // The runner is drawn after the robots so it appears on top of them.
                gameSpriteBatch.Draw(_runner.Texture, rect, _runner.Rect, Color.White, 0, _origin, SpriteEffects.None, 0);

            }

            // ブロック復元アニメーション
            {
				// 復元過渡開始相当
				const double RESTORING_TRANSIENT_START = 0.7;	// 0 ～ 1.0 の少数

                foreach (MeltingBlockInfo info in _runner.GetMeltingBlocks())
                {
                    // Restoring frames begin once the counter passes 0.7, mapping the remaining
                    // 0.3 onto 16 frames; e.g. 0.85 gives frame 8. They are drawn last, over the
                    // characters.
                    if (RESTORING_TRANSIENT_START < info.RestoringCounter)
                    {
                        frameRect.X = (int)((info.RestoringCounter - RESTORING_TRANSIENT_START) * (1.0/(1.0 - RESTORING_TRANSIENT_START)) * 16) * 32;

                        rect.X = info.X * 32;
                        rect.Y = info.Y * 32;

                        gameSpriteBatch.Draw(_blockRestoringTexture, rect, frameRect, Color.White, 0, _origin, SpriteEffects.None, 0);
                    }
                }

                // Spriteブラシの終了
                gameSpriteBatch.End();
            }
        }
    }
}
