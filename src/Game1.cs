/*
 * Builds five screen components, registers them with the framework and runs a state machine that
 * decides which one is active. Each frame, Update inspects the enabled screen and, once that
 * screen reports a finish, a selection or a play result, switches to the next screen through
 * ShowScreen. The remaining runner count lives here, while the current stage number is held by the
 * starting-stage screen and read back by the clear and retry paths. Title selections also change
 * the back buffer size or the full-screen setting.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Ma.Game.LR
{
    /// <summary>
    /// ゲーム本体。５つの画面を生成し、画面の遷移をつなぎます。
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// ゲーム開始時の残りランナー数
        /// </summary>
        private static int START_RUNNER = 5;

        private GraphicsDeviceManager _graphics;

        private TitleScreen _titleScreen;
        private StartingStageScreen _startingStageScreen;
        private GameScreen _gameScreen;
        private ClearStageScreen _clearStageScreen;
        private GameoverScreen _gameoverScreen;

        /// <summary>
        /// 残りランナー数
        /// </summary>
        private int _leftRunner;

        /// <summary>
        /// 選択中の画面モード（グラフィックアダプタの表示モード）の番号
        /// </summary>
        private int _displayModeIndex;

        public Game1()
        {
            // The manager is created in the constructor so the framework can create the graphics
            // device before Initialize runs.
            _graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
        }

        /// <summary>
        /// グラフィックデバイスの生成後に各画面を生成し、タイトル画面から始めます。
        /// </summary>
        protected override void Initialize()
        {
            _titleScreen = new TitleScreen(this);
            _startingStageScreen = new StartingStageScreen(this);
            _gameScreen = new GameScreen(this);
            _clearStageScreen = new ClearStageScreen(this);
            _gameoverScreen = new GameoverScreen(this);

            // Registering the screens lets base.Update and base.Draw call each of them; they are
            // called in the order they are added here.
            Components.Add(_titleScreen);
            Components.Add(_startingStageScreen);
            Components.Add(_gameScreen);
            Components.Add(_clearStageScreen);
            Components.Add(_gameoverScreen);

            // base.Initialize initializes the registered screens, so StartTitle is called only
            // afterwards.
            base.Initialize();

            StartTitle();
        }   // Initialize

        /// <summary>
        /// 指定した画面だけを有効・表示にします。
        /// </summary>
        /// <param name="screen">有効にする画面</param>
        private void ShowScreen(DrawableGameComponent screen)
        {
            foreach (DrawableGameComponent component in Components)
            {
                // The comparison is by reference: only the given screen is enabled and visible,
                // and every other registered component is disabled and hidden.
                component.Enabled = component == screen;
                component.Visible = component == screen;
            }
        }   // ShowScreen

        private void StartTitle()
        {
            ShowScreen(_titleScreen);
            _titleScreen.StartTitle();
        }   // StartTitle

        /// <summary>
        /// スタートステージ画面を指定したステージ番号で表示します。
        /// </summary>
        /// <param name="stageNo">ステージ番号</param>
        private void StartStartingStage(int stageNo)
        {
            _startingStageScreen.StageNo = stageNo;
            _startingStageScreen.LeftRunner = _leftRunner;
            ShowScreen(_startingStageScreen);
        }   // StartStartingStage

        /// <summary>
        /// 表示中の画面の状態から次の画面に切り替え、各画面を更新します。
        /// </summary>
        /// <param name="gameTime">現在時刻</param>
        protected override void Update(GameTime gameTime)
        {
            // The else-if chain makes at most one screen change per frame. The starting-stage,
            // clear and game-over screens only cause a change once they report IsFinished.
            if (_titleScreen.Enabled)
            {
                UpdateTitle();
            }
            else if (_startingStageScreen.Enabled && _startingStageScreen.IsFinished)
            {
                if (_startingStageScreen.IsCanceled)
                {
                    StartTitle();
                }
                else
                {
                    // The game screen plays the stage number that the starting-stage screen was
                    // given.
                    _gameScreen.StartStage(_startingStageScreen.StageNo);
                    ShowScreen(_gameScreen);
                }
            }
            else if (_gameScreen.Enabled)
            {
                UpdateGame();
            }
            else if (_clearStageScreen.Enabled && _clearStageScreen.IsFinished)
            {
                // The next stage number is derived from the starting-stage screen, so clearing
                // stage 3 shows stage 4. The runner count carries over unchanged.
                StartStartingStage(_startingStageScreen.StageNo + 1);
            }
            else if (_gameoverScreen.Enabled && _gameoverScreen.IsFinished)
            {
                StartTitle();
            }

            // Runs after the transition, so a newly enabled screen is updated in the same frame.
            base.Update(gameTime);
        }   // Update

        /// <summary>
        /// タイトル画面で選ばれた項目を処理します。
        /// </summary>
        private void UpdateTitle()
        {
            switch (_titleScreen.Selected)
            {
                case TitleScreen.SelectedItem.Start:
                    _leftRunner = START_RUNNER;
                    StartStartingStage(1);
                    break;
                case TitleScreen.SelectedItem.End:
                    Exit();
                    break;
                case TitleScreen.SelectedItem.ScreenModeNext:
                    ChangeDisplayMode(1);
                    break;
                case TitleScreen.SelectedItem.ScreenModePrev:
                    ChangeDisplayMode(-1);
                    break;
                case TitleScreen.SelectedItem.ScreenModeFullScreen:
                    _graphics.IsFullScreen = true;
                    _graphics.ApplyChanges();
                    break;
                case TitleScreen.SelectedItem.ScreenModeWindow:
                    _graphics.IsFullScreen = false;
                    _graphics.ApplyChanges();
                    break;
            }
            // Clearing the selection stops the same choice from being handled again on the next
            // frame, since the title screen stays enabled after a display mode change.
            _titleScreen.Selected = TitleScreen.SelectedItem.Unselected;
        }   // UpdateTitle

        /// <summary>
        /// グラフィックアダプタの次（または前）の表示モードの大きさをバックバッファの大きさにします。
        /// </summary>
        /// <param name="step">1 なら次、-1 なら前の表示モード</param>
        private void ChangeDisplayMode(int step)
        {
            DisplayMode[] modes = GraphicsAdapter.DefaultAdapter.SupportedDisplayModes.ToArray();
            // Adding modes.Length keeps the left operand non-negative, because C# % keeps the
            // sign. With 4 modes, index 0 and step -1 give (0 - 1 + 4) % 4 = 3, which wraps to the
            // last mode. The index starts at 0, so the first "next" selects mode 1.
            _displayModeIndex = (_displayModeIndex + step + modes.Length) % modes.Length;
            _graphics.PreferredBackBufferWidth = modes[_displayModeIndex].Width;
            _graphics.PreferredBackBufferHeight = modes[_displayModeIndex].Height;
            _graphics.ApplyChanges();
        }   // ChangeDisplayMode

        /// <summary>
        /// プレイの状況から次の画面に切り替えます。
        /// </summary>
        private void UpdateGame()
        {
            switch (_gameScreen.Status)
            {
                case GameScreen.PlayStatus.Clear:
                    _clearStageScreen.StageNo = _startingStageScreen.StageNo;
                    ShowScreen(_clearStageScreen);
                    break;
                case GameScreen.PlayStatus.Out:
                    // A lost runner retries the same stage while any runners remain. Starting from
                    // 5, the fifth Out leaves 0 and leads to game over.
                    _leftRunner--;
                    if (0 < _leftRunner)
                    {
                        StartStartingStage(_startingStageScreen.StageNo);
                    }
                    else
                    {
                        ShowScreen(_gameoverScreen);
                    }
                    break;
                // Giving up ends the game no matter how many runners remain.
                case GameScreen.PlayStatus.Giveup:
                    ShowScreen(_gameoverScreen);
                    break;
            }
        }   // UpdateGame

        /// <summary>
        /// 画面を消去し、表示中の画面を描きます。
        /// </summary>
        /// <param name="gameTime">現在時刻</param>
        protected override void Draw(GameTime gameTime)
        {
            // The screen is cleared before base.Draw, so the visible screen draws onto a black
            // background.
            GraphicsDevice.Clear(Color.Black);

            base.Draw(gameTime);
        }   // Draw
    }
}
