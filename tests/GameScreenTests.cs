/*
 * Checks play rules decided in GameScreen.Update by writing small maps and holding keys for set
 * numbers of frames, then watching the screen's status. The rules covered are the escape ladder
 * and clearing, gold carried by a robot, the robot slow-down item, and a brick refilling over the
 * runner. Keys go through Play's shared static list and are cleared after each test, because the
 * fixture's game is shared.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Ma.Game.Action.Logic;
using Ma.Game.Action.Logic.LodeRunner;
using Xunit;

namespace Ma.Game.LR.Tests
{
    /// <summary>
    /// GameScreen.Update が判定するプレイの規則のテスト
    /// </summary>
    [Collection("game")]
    public class GameScreenTests : IDisposable
    {
        private readonly GameFixture _game;

        public GameScreenTests(GameFixture game)
        {
            _game = game;
        }

        public void Dispose() => Play.Keys.Clear();

        private GameScreen.PlayStatus Status => _game.Screen.Status;

        private void Hold(Keys key, int frames)
        {
            Play.Hold(key);
            _game.Frames(frames);
            Play.Release(key);
        }

        /// <summary>
        /// Updates one frame at a time until the status matches or max frames pass, and fails the
        /// test if it never matches. The returned count measures how long the rule took.
        /// </summary>
        private int FramesUntil(GameScreen.PlayStatus status, int max = 1000)
        {
            int frames = 0;
            for (; Status != status && frames < max; frames++)
                _game.Frames(1);
            Assert.Equal(status, Status);
            return frames;
        }

        [Fact]
        public void EscapeLadderAppearsWhenNoGoldIsLeftAndLeavingTheTopClears()
        {
            // Gold lies at x=0, the runner starts at x=4, and column 6 holds the blocks coded 6.
            // At 0.125 cells per frame, 16 frames of Right reach column 6. With gold still left,
            // climbing there keeps the status at Playing. Then 48 frames Left (6 cells) take the
            // gold and 48 frames Right return, after which Up clears within 30 frames.
            _game.StartMap("00000060", "70009060", "22222222");
            Hold(Keys.Right, 16);
            Hold(Keys.Up, 16);
            Assert.Equal(GameScreen.PlayStatus.Playing, Status);

            Hold(Keys.Left, 48);
            Hold(Keys.Right, 48);
            Play.Hold(Keys.Up);
            FramesUntil(GameScreen.PlayStatus.Clear, 30);
        }

        [Fact]
        public void GoldCarriedByARobotKeepsTheLadderHidden()
        {
            // The fixed random is in place only while the map starts and the 108 frames run, and
            // the robot's random is restored afterwards.
            using (new FixedRobotRandom())
            {
                _game.StartMap("00000060", "87020960", "22222222");
                Hold(Keys.Right, 8);
                Hold(Keys.Up, 100);
            }

            var robot = GameFixture.Field<List<RobotCharacter>>(_game.Screen, "_robots")[0];
            Assert.True(robot.HasGold);
            Assert.Equal(GameScreen.PlayStatus.Playing, Status);
            // The runner is still at Y 1.0, the row it started on, because the column-6 ladder
            // never appears while the robot holds the gold.
            Assert.Equal(1.0, GameFixture.Field<SpriteCharacter>(_game.Screen, "_runner").Position.Y);
        }

        [Fact]
        public void RobotSpeedDownItemSlowsTheRobotThatCatchesTheRunner()
        {
            // The runner at x=15 and the robot at x=0 are on one floor; eight frames of Left move
            // the runner one cell, and then the robot walks over to catch it.
            _game.StartMap("8000000000000009", "2222222222222222");
            Hold(Keys.Left, 8);
            int withoutItem = FramesUntil(GameScreen.PlayStatus.Out);

            // The only change is the item at x=14, the cell the runner reaches with those eight
            // frames of Left.
            _game.StartMap("80000000000000@9", "2222222222222222");
            Hold(Keys.Left, 8);
            int withItem = FramesUntil(GameScreen.PlayStatus.Out);

            // ロボットの速さが半分になり、残り約 13 マスに倍の時間がかかる
            Assert.InRange(withItem - withoutItem, 150, 250);
        }

        [Fact]
        public void BrickRefillingOnTheRunnerIsOut()
        {
            // X digs the brick at (2,1) to the runner's right, and walking right drops the runner
            // into the hole. In DugHoleRefillsAfterItsTime a hole refills 200 to 300 frames after
            // digging, and this refill makes the status Out.
            _game.StartMap("09000", "22122", "22222");
            Hold(Keys.X, 1);
            _game.Frames(30);
            Hold(Keys.Right, 16);

            int frames = FramesUntil(GameScreen.PlayStatus.Out, 400);
            Assert.InRange(frames, 200, 400);
        }
    }
}
