/*
 * Plays a timed intro animation on the title screen, then shows a still title with two prompts and
 * turns keyboard or first-gamepad input into a SelectedItem value that other code reads. Draw
 * drives the intro: on its first call it records the start time and plays the jingle, picks layers
 * by elapsed milliseconds, and sets the finished flag at 3800 ms. Update ignores all input until
 * that flag is set, so input depends on Draw having run. The intro runs once per instance, because
 * neither the start time nor the flag is ever reset, and Selected is never cleared here once it is
 * Start or End.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Ma.Game.LR
{
    public class TitleScreen : DrawableGameComponent
    {
        /// <summary>
        /// After a direction is accepted, the next 30 Update calls ignore direction input, and the
        /// screen-mode selection stays visible only until the first of them.
        /// </summary>
        private static int MAX_INVALID_KEY_PRESS_COUNTER = 30;

        private static string _start = "PUSH SPACE TO START";
        private static string _end = "PUSH ESC TO END";

        public enum SelectedItem
        {
            Unselected,

            Start,
            Replay,
            End,

            ScreenModeNext,
            ScreenModePrev,
            ScreenModeFullScreen,
            ScreenModeWindow
        }

        private SpriteBatch gameSpriteBatch;
        private Texture2D _titleBackTexture;
        /// <summary>
        /// Set by Draw once the intro reaches 3800 ms; it gates input in Update and switches Draw
        /// to the still layout.
        /// </summary>
        private bool _isTitleVideoPlayFinished;
        private Texture2D[] _titleTan = new Texture2D[4];
        private Texture2D[] _titleGirl = new Texture2D[7];

        /// <summary>
        /// Negative infinity marks the intro as not yet started; Draw tests for a negative value
        /// and replaces it with the first TotalGameTime it sees.
        /// </summary>
        private double _startTimingMilliSec = Double.NegativeInfinity;

        public SelectedItem Selected = SelectedItem.Unselected;

        private int _invalidKeyPressCounter;

        /// <summary>
        /// Escape or Back only selects End after an Update has seen both released, so a press
        /// already held when the screen is enabled does not end at once.
        /// </summary>
        protected bool _prevEscapeUpped;

        public TitleScreen(Microsoft.Xna.Framework.Game game)
            : base(game)
        {
            _titleBackTexture = Game.Content.Load<Texture2D>(Path.Combine("default", "Background", "Title_Back"));

            // Indexes 0 to 3 fill the four-slot array exactly, loading Title_Tan0 to Title_Tan3.
            for (int i = 0; i <= 3; i++)
            {
                _titleTan[i] = Game.Content.Load<Texture2D>(
                    Path.Combine("default", "Background", String.Format("Title_Tan{0}", i)));
            }

            // Indexes 0 to 6 fill the seven-slot array exactly.
            for (int i = 0; i <= 6; i++)
            {
                _titleGirl[i] = Game.Content.Load<Texture2D>(
                    Path.Combine("default", "Background", String.Format("Title_Girl{0}", i)));
            }

            GameSound.LoadBgm(Game, "default", "Title");
            GameSound.LoadSound(Game, "default", "TanTanTanTanTitle");

            IGraphicsDeviceService graphicsService =
                Game.Services.GetService(typeof(IGraphicsDeviceService)) as IGraphicsDeviceService;
            gameSpriteBatch = new SpriteBatch(graphicsService.GraphicsDevice);
        }

        /// <summary>
        /// Allows the game component to perform any initialization it needs to before starting
        /// to run.  This is where it can query for any required services and load content.
        /// </summary>

        public override void Initialize()
        {
            base.Initialize();
        }

        protected override void OnEnabledChanged(Object sender, EventArgs args)
        {
            base.OnEnabledChanged(sender, args);

            // Any enable or disable change requires a fresh release of Escape and Back before End
            // can be chosen again.
            _prevEscapeUpped = false;
        }
        /// <summary>
        /// Allows the game component to update itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);


            if (_isTitleVideoPlayFinished)
            {
                var keyState = Keyboard.GetState();
                var state = GamePad.GetState(PlayerIndex.One);

                if (keyState.IsKeyDown(Keys.Space) ||
                    state.IsButtonDown(Buttons.Start))
                {
                    this.Selected = SelectedItem.Start;
                }
                // Checked after the Start test, so if Space and Escape are both down in the same
                // Update, End overwrites Start.
                if (_prevEscapeUpped)
                {
                    if (keyState.IsKeyDown(Keys.Escape) ||
                        state.IsButtonDown(Buttons.Back))
                    {
                        this.Selected = SelectedItem.End;
                    }
                }

                // The release is recorded after the press test, so it must be seen in an earlier
                // Update than the press that selects End.
                if (keyState.IsKeyUp(Keys.Escape) &&
                    state.IsButtonUp(Buttons.Back))
                {
                    _prevEscapeUpped = true;
                }

                // The else-if order decides between held directions: Left wins over Right, Right
                // over Up, and Up over Down; Left maps to ScreenModeNext and Right to
                // ScreenModePrev.
                if (0 == _invalidKeyPressCounter)
                {
                    if (keyState.IsKeyDown(Keys.Left) ||
                        state.IsButtonDown(Buttons.DPadLeft))
                    {
                        Selected = SelectedItem.ScreenModeNext;
                        _invalidKeyPressCounter = MAX_INVALID_KEY_PRESS_COUNTER;
                    }
                    else if (keyState.IsKeyDown(Keys.Right) ||
                        state.IsButtonDown(Buttons.DPadRight))
                    {
                        Selected = SelectedItem.ScreenModePrev;
                        _invalidKeyPressCounter = MAX_INVALID_KEY_PRESS_COUNTER;
                    }
                    else if (keyState.IsKeyDown(Keys.Up) ||
                        state.IsButtonDown(Buttons.DPadUp))
                    {
                        Selected = SelectedItem.ScreenModeFullScreen;
                        _invalidKeyPressCounter = MAX_INVALID_KEY_PRESS_COUNTER;
                    }
                    else if (keyState.IsKeyDown(Keys.Down) ||
                        state.IsButtonDown(Buttons.DPadDown))
                    {
                        Selected = SelectedItem.ScreenModeWindow;
                        _invalidKeyPressCounter = MAX_INVALID_KEY_PRESS_COUNTER;
                    }
                }
                else
                {
                    // Counts down once per Update; from 30, direction input is accepted again on
                    // the 31st Update after the press.
                    _invalidKeyPressCounter--;
                    // Clears only screen-mode choices, so a Start or End made during the lockout
                    // survives.
                    if (SelectedItem.Start != Selected && SelectedItem.End != Selected)
                    {
                        Selected = SelectedItem.Unselected;
                    }
                }
            }
        }

        /// <summary>
        /// Starts the Title background music loaded in the constructor.
        /// </summary>
        public void StartTitle()
        {
            GameSound.PlayBgm("Title");
        }

        /// <summary>
        /// Allows the game component to draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            gameSpriteBatch.Begin();
            Rectangle bounds = gameSpriteBatch.GraphicsDevice.PresentationParameters.Bounds;

            if (!_isTitleVideoPlayFinished)
            {
                // Only true on the first Draw, so the start time is taken and the jingle played
                // exactly once.
                if (_startTimingMilliSec < 0)
                {
                    _startTimingMilliSec = gameTime.TotalGameTime.TotalMilliseconds;
                    GameSound.PlaySoundEffect("TanTanTanTanTitle");
                }

                // Elapsed intro time in milliseconds, measured from the first Draw rather than
                // from game start.
                double t = gameTime.TotalGameTime.TotalMilliseconds - _startTimingMilliSec;

                gameSpriteBatch.Draw(_titleBackTexture, bounds, Color.White);

                // The first matching range picks one girl frame; for example t = 1550 skips the
                // earlier ranges and lands in the under-1610 branch, drawing frame 5. Frames 4 and
                // 5 alternate from 1240 to 2710 ms, frame 6 holds until 3200 ms, then frame 0.
                if (t < 770)
                {
                    gameSpriteBatch.Draw(_titleGirl[1], bounds, Color.White);
                }
                else if (t < 1070)
                {
                    gameSpriteBatch.Draw(_titleGirl[2], bounds, Color.White);
                }
                else if (t < 1240)
                {
                    gameSpriteBatch.Draw(_titleGirl[3], bounds, Color.White);
                }
                else if (t < 1500)
                {
                    gameSpriteBatch.Draw(_titleGirl[4], bounds, Color.White);
                }
                else if (t < 1610)
                {
                    gameSpriteBatch.Draw(_titleGirl[5], bounds, Color.White);
                }
                else if (t < 1840)
                {
                    gameSpriteBatch.Draw(_titleGirl[4], bounds, Color.White);
                }
                else if (t < 1970)
                {
                    gameSpriteBatch.Draw(_titleGirl[5], bounds, Color.White);
                }
                else if (t < 2210)
                {
                    gameSpriteBatch.Draw(_titleGirl[4], bounds, Color.White);
                }
                else if (t < 2340)
                {
                    gameSpriteBatch.Draw(_titleGirl[5], bounds, Color.White);
                }
                else if (t < 2570)
                {
                    gameSpriteBatch.Draw(_titleGirl[4], bounds, Color.White);
                }
                else if (t < 2710)
                {
                    gameSpriteBatch.Draw(_titleGirl[5], bounds, Color.White);
                }
                else if (t < 3200)
                {
                    gameSpriteBatch.Draw(_titleGirl[6], bounds, Color.White);
                }
                else
                {
                    gameSpriteBatch.Draw(_titleGirl[0], bounds, Color.White);
                }

                // These overlays accumulate rather than replace each other: at t = 2000 the first
                // three are drawn, and the fourth joins at 2450 ms.
                if (1240 <= t)
                {
                    gameSpriteBatch.Draw(_titleTan[0], bounds, Color.White);
                }
                if (1610 <= t)
                {
                    gameSpriteBatch.Draw(_titleTan[1], bounds, Color.White);
                }
                if (1970 <= t)
                {
                    gameSpriteBatch.Draw(_titleTan[2], bounds, Color.White);
                }
                if (2450 <= t)
                {
                    gameSpriteBatch.Draw(_titleTan[3], bounds, Color.White);
                }

                // The still layout below runs in this same Draw, so on this frame it is drawn over
                // the last intro frame.
                if (3800 <= t)
                {
                    _isTitleVideoPlayFinished = true;
                }
            }

            if (_isTitleVideoPlayFinished)
            {
                gameSpriteBatch.Draw(_titleBackTexture, bounds, Color.White);
                gameSpriteBatch.Draw(_titleGirl[0], bounds, Color.White);
                gameSpriteBatch.Draw(_titleTan[0], bounds, Color.White);
                gameSpriteBatch.Draw(_titleTan[1], bounds, Color.White);
                gameSpriteBatch.Draw(_titleTan[2], bounds, Color.White);
                gameSpriteBatch.Draw(_titleTan[3], bounds, Color.White);

                // The font is requested from the content manager on every Draw of the still
                // screen.
                SpriteFont titleFont =
                Game.Content.Load<SpriteFont>(Path.Combine("default", "sprites", "TitleFont"));
                // Each prompt is centred horizontally as (screen width minus text width) / 2; for
                // an 800-pixel screen and 400-pixel text, x = 200.
                Vector2 titleSize = titleFont.MeasureString(_start);
                gameSpriteBatch.DrawString(titleFont, _start,
                    new Vector2((bounds.Width - titleSize.X) / 2, bounds.Height / 2), Color.Goldenrod);
                // The second prompt sits one text-height below the first, using its own measured
                // height.
                titleSize = titleFont.MeasureString(_end);
                gameSpriteBatch.DrawString(titleFont, _end,
                    new Vector2((bounds.Width - titleSize.X) / 2, bounds.Height / 2 + titleSize.Y), Color.Goldenrod);
            }

            gameSpriteBatch.End();
        }
    }
}
