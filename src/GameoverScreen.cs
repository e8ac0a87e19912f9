using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Ma.Game.LR
{
    /// <summary>
    /// Shows the game-over background with "GAME OVER" and raises IsFinished; the owner reads that
    /// flag, and this class never hides itself.
    /// </summary>
    public class GameoverScreen : DrawableGameComponent
    {
        private static int MAX_WAIT_COUNTER = 220;

        private SpriteBatch gameSpriteBatch;
        private Texture2D _gameoverTexture;

        public bool IsFinished;

        private bool _isSelectingStage;
        private int _waitCounter;

        public GameoverScreen(Microsoft.Xna.Framework.Game game) : base(game)
        {
            _gameoverTexture = Game.Content.Load<Texture2D>(Path.Combine("default", "Background", "Gameover"));

            GameSound.LoadSound(Game, "default", "Gameover");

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

            // Toggling Enabled either way rewinds the counter, so the next Update replays the
            // jingle and the timeout restarts.
            _waitCounter = 0;
            IsFinished = false;
        }

        /// <summary>
        /// Allows the game component to update itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            KeyboardState keyState = Keyboard.GetState();
            GamePadState state = GamePad.GetState(PlayerIndex.One);

            if (keyState.IsKeyDown(Keys.Escape) ||
                state.IsButtonDown(Buttons.Back))
            {
                IsFinished = true;
            }

            // Runs only on the first Update after a reset, so the BGM stop and the effect happen
            // once per showing.
            if (0 == _waitCounter)
            {
                GameSound.StopBgm();
                GameSound.PlaySoundEffect("Gameover");
            }
            _waitCounter++;
            // Counts Update calls, not time: the counter passes 220 on the 221st call. While
            // _isSelectingStage is true, only Escape or Back ends the screen.
            if ((!_isSelectingStage) && (MAX_WAIT_COUNTER < _waitCounter))
            {
                IsFinished = true;
            }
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

            gameSpriteBatch.Draw(_gameoverTexture, bounds, Color.White);

            // Requested on every Draw; after the first call ContentManager hands back the font it
            // already loaded.
            SpriteFont titleFont =
                Game.Content.Load<SpriteFont>(Path.Combine("default", "sprites", "TitleFont"));
            string gameover = "GAME OVER";
            Vector2 titleSize = titleFont.MeasureString(gameover);
            // Centred horizontally, with the text's top edge at mid-height. Example: a screen 800
            // wide and text 200 wide give X = 300.
            gameSpriteBatch.DrawString(titleFont, gameover,
                new Vector2((bounds.Width - titleSize.X) / 2, bounds.Height / 2), _isSelectingStage ? Color.Fuchsia : Color.GhostWhite);

            gameSpriteBatch.End();
        }
    }
}
