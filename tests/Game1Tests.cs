/*
 * Drives a whole Game1 one frame at a time with simulated keys, through title, stage start, play,
 * clear, game over and back. The tests cover exiting, display-mode changes, stage selection,
 * losing every runner and giving up. Each test makes its own Play and waits past the title
 * animation before its first key. It then checks which screen is both enabled and visible.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Ma.Game.LR.Tests
{
    /// <summary>
    /// Game1 がつなぐ画面遷移のテスト
    /// </summary>
    public class Game1Tests
    {
        [Fact]
        public void StartsOnTitleAndSpaceLeadsThroughStartingStageToPlay()
        {
            // DrawAll keeps Draw running after the title, so the screens other than the title are
            // drawn in this test too.
            using var play = new Play { DrawAll = true };
            Assert.True(play.Shows<TitleScreen>());
            // Before any key, only the title is active: the game screen is not enabled and the
            // stage-start screen is not visible.
            Assert.False(play.Screen<GameScreen>().Enabled || play.Screen<StartingStageScreen>().Visible);

            play.PastTitleVideo();
            play.Press(Keys.Space);
            Assert.True(play.Shows<StartingStageScreen>());
            Assert.False(play.Screen<TitleScreen>().Enabled);
            // Space starts from stage 1.
            Assert.Equal(1, play.Screen<StartingStageScreen>().StageNo);

            // With no stage chosen, the stage-start screen moves on to play by itself within
            // Until's default of 3000 frames.
            Assert.True(play.Until(() => play.Shows<GameScreen>()));
            play.Frames(10);
            Assert.Equal(GameScreen.PlayStatus.Playing, play.Screen<GameScreen>().Status);
        }

        [Fact]
        public void EscOnTitleEndsTheGame()
        {
            using var play = new Play();
            play.PastTitleVideo();
            Assert.False(play.Exiting);

            play.Press(Keys.Escape);
            Assert.True(play.Exiting);
        }

        [Fact]
        public void ArrowKeysOnTitleChangeTheScreenMode()
        {
            using var play = new Play();
            play.PastTitleVideo();
            // The expected sizes come from the adapter's own mode list, so the checks fit any
            // machine. Left moves to index 1 modulo the count. The first Right returns to index 0,
            // and a second Right wraps round to the last mode.
            DisplayMode[] modes = GraphicsAdapter.DefaultAdapter.SupportedDisplayModes.ToArray();
            var graphics = (GraphicsDeviceManager)play.Game.Services.GetService<IGraphicsDeviceManager>();

            play.Press(Keys.Left);
            Assert.Equal(modes[1 % modes.Length].Width, graphics.PreferredBackBufferWidth);
            Assert.Equal(modes[1 % modes.Length].Height, graphics.PreferredBackBufferHeight);
            // Changing the mode leaves no title menu item selected.
            Assert.Equal(TitleScreen.SelectedItem.Unselected, play.Screen<TitleScreen>().Selected);

            play.Frames(30);
            play.Press(Keys.Right);
            Assert.Equal(modes[0].Width, graphics.PreferredBackBufferWidth);

            play.Frames(30);
            play.Press(Keys.Right);
            Assert.Equal(modes[modes.Length - 1].Width, graphics.PreferredBackBufferWidth);

            play.Frames(30);
            // Up switches to full screen and Down goes back to windowed, and neither key leaves
            // the title.
            play.Press(Keys.Up);
            Assert.True(graphics.IsFullScreen);

            play.Frames(30);
            play.Press(Keys.Down);
            Assert.False(graphics.IsFullScreen);
            Assert.True(play.Shows<TitleScreen>());
        }

        [Fact]
        public void StageIsSelectedWithAOrSAndEscGoesBackToTitle()
        {
            using var play = new Play();
            play.PastTitleVideo();
            play.Press(Keys.Space);
            var starting = play.Screen<StartingStageScreen>();

            // From stage 1, A gives 100 and two presses of S then give 2, so the stage number
            // wraps between 100 and 1.
            play.Press(Keys.A);
            Assert.Equal(100, starting.StageNo);
            play.Press(Keys.S);
            play.Press(Keys.S);
            Assert.Equal(2, starting.StageNo);

            // After A or S the screen is still showing 300 frames later; another test presses
            // Space to start the chosen stage.
            play.Frames(300);
            Assert.True(play.Shows<StartingStageScreen>());

            play.Press(Keys.Escape);
            Assert.True(play.Shows<TitleScreen>());
            Assert.False(play.Exiting);
        }

        [Fact]
        public void EscOnTheLastFrameOfStartingStageGoesBackToTitle()
        {
            using var play = new Play();
            play.PastTitleVideo();
            play.Press(Keys.Space);
            var starting = play.Screen<StartingStageScreen>();

            // 待ち時間の終わるフレームで Esc: 効果音の停止が 2 度呼ばれる
            Assert.True(play.Until(() => 225 == GameFixture.Field<int>(starting, "_waitCounter")));
            Play.Hold(Keys.Escape);
            play.Frames(2);
            Play.Release(Keys.Escape);
            Assert.True(play.Shows<TitleScreen>());
        }

        [Fact]
        public void ClearShowsClearScreenThenNextStage()
        {
            using var play = new Play();
            play.PastTitleVideo();
            play.Press(Keys.Space);
            // Two presses of S choose stage 3, and Space starts it.
            play.Press(Keys.S);
            play.Press(Keys.S);
            play.Press(Keys.Space);
            Assert.True(play.Until(() => play.Shows<GameScreen>()));

            // 3 面は stagemap.xml に無いので既定のマップ: 金塊が無く、右の隠し梯子で上に抜けられる
            Play.Hold(Keys.Right);
            // Right is held for eight frames before Up is held; the clear screen must then appear
            // within 100 frames.
            play.Frames(8);
            Play.Release(Keys.Right);
            Play.Hold(Keys.Up);
            Assert.True(play.Until(() => play.Shows<ClearStageScreen>(), 100));
            Play.Release(Keys.Up);

            Assert.True(play.Until(() => play.Shows<StartingStageScreen>()));
            // Clearing stage 3 sets up stage 4 next.
            Assert.Equal(4, play.Screen<StartingStageScreen>().StageNo);
        }

        [Fact]
        public void OutRestartsTheStageWhileRunnersAreLeftThenGameIsOver()
        {
            using var play = new Play();
            play.PastTitleVideo();
            play.Press(Keys.Space);

            // Every loss that returns to the stage-start screen must keep stage 1; the loop ends
            // when some other screen follows.
            int restarts = 0;
            while (true)
            {
                Assert.True(play.Until(() => play.Shows<GameScreen>()));
                // 1 面のロボットがランナーを捕まえる
                Assert.True(play.Until(() => !play.Shows<GameScreen>()));
                if (!play.Shows<StartingStageScreen>())
                    break;
                Assert.Equal(1, play.Screen<StartingStageScreen>().StageNo);
                restarts++;
            }

            // Four restarts mean the fifth loss is the one that ends the game, and the game-over
            // screen then leads back to the title on its own.
            Assert.Equal(4, restarts);
            Assert.True(play.Shows<GameoverScreen>());
            Assert.True(play.Until(() => play.Shows<TitleScreen>()));
        }

        [Fact]
        public void GiveupShowsGameOverThenTitle()
        {
            using var play = new Play();
            play.PastTitleVideo();
            play.Press(Keys.Space);
            Assert.True(play.Until(() => play.Shows<GameScreen>()));

            // With Esc held during play, the first frame sets Giveup and the next frame shows game
            // over.
            Play.Hold(Keys.Escape);
            play.Frames(1);
            Assert.Equal(GameScreen.PlayStatus.Giveup, play.Screen<GameScreen>().Status);
            play.Frames(1);
            Assert.True(play.Shows<GameoverScreen>());
            Play.Release(Keys.Escape);

            Assert.True(play.Until(() => play.Shows<TitleScreen>()));
            // Giving up returns to the title without ending the program.
            Assert.False(play.Exiting);
        }
    }
}
