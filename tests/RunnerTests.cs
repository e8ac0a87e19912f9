/*
 * Moves a RunnerCharacter built from digit rows on its own, one Move per frame, holding keys
 * through Play's shared list. The tests check falling, walls, ladders, bars, digging and
 * refilling, taking gold, and the three runner items. Positions are in cells, and a plain step is
 * 0.125 of a cell, so eight frames move one cell.
 */
using System;
using Microsoft.Xna.Framework.Input;
using Ma.Game.Action.Logic;
using Ma.Game.Action.Logic.LodeRunner;
using Xunit;

namespace Ma.Game.LR.Tests
{
    /// <summary>
    /// RunnerAlgorithm（LodeRunnerRule）で動く RunnerCharacter のテスト
    /// </summary>
    [Collection("game")]
    public class RunnerTests : IDisposable
    {
        /// <summary>
        /// The key stays held across every Move call and is released afterwards.
        /// </summary>
        private static void Move(RunnerCharacter runner, Keys key, int frames)
        {
            Play.Hold(key);
            Move(runner, frames);
            Play.Release(key);
        }

        private static void Move(RunnerCharacter runner, int frames)
        {
            for (int i = 0; i < frames; i++)
                runner.Move();
        }

        public void Dispose() => Play.Keys.Clear();

        [Fact]
        public void RunnerFallsUntilGround()
        {
            // Starting at (1,0) above two empty rows with ground under them, 40 frames are enough
            // to land at Y 2.
            var runner = new Rows("090", "000", "000", "222").Runner();
            Move(runner, 40);
            Assert.Equal((1.0, 2.0), (runner.Position.X, runner.Position.Y));
        }

        [Fact]
        public void ConcreteStopsTheRunner()
        {
            // Concrete at x=2 keeps the runner at x=1 through 10 frames of Right. Eight frames of
            // Left at 0.125 per frame then reach x=0.
            var runner = new Rows("0920", "2222").Runner();
            Move(runner, Keys.Right, 10);
            Assert.Equal(1.0, runner.Position.X);
            Move(runner, Keys.Left, 8);
            Assert.Equal(0.0, runner.Position.X);
        }

        [Fact]
        public void RunnerClimbsOnlyOnLadders()
        {
            // Up at x=2 finds no ladder and leaves Y at 1. Sixteen frames of Left reach the ladder
            // at x=0, and eight frames of Up then reach the top row.
            var runner = new Rows("3000", "3090", "2222").Runner();
            Move(runner, Keys.Up, 8);
            Assert.Equal(1.0, runner.Position.Y);
            Move(runner, Keys.Left, 16);
            Move(runner, Keys.Up, 8);
            Assert.Equal((0.0, 0.0), (runner.Position.X, runner.Position.Y));
        }

        [Fact]
        public void RunnerOffTheGridBesideALadderFirstAlignsVertically()
        {
            // 横も縦もずれた位置で左を押すと、まず縦に揃える（GoLeft と GoUp・GoDown が呼び合わない）
            var runner = new Rows("9000", "0300", "0300", "2222").Runner();
            // The position is set directly, off the grid on both axes, beside the ladder in column
            // 1.
            runner.Position = new SpritePosition<double>(1.25, 1.125);
            Move(runner, Keys.Left, 1);
            // From Y 1.125 the runner moves to 1.0, the nearer row, while X stays 1.25.
            Assert.Equal((1.25, 1.0), (runner.Position.X, runner.Position.Y));

            runner.Position = new SpritePosition<double>(1.25, 1.625);
            Move(runner, Keys.Left, 1);
            // From 1.625 it steps 0.125 down to 1.75, toward row 2, the nearer one.
            Assert.Equal((1.25, 1.75), (runner.Position.X, runner.Position.Y));
        }

        [Fact]
        public void RunnerHangsOnBarsAndDropsWithDown()
        {
            // Twenty-four frames take the runner three cells along the bars coded 4. One frame of
            // Down lets go, and it falls through the empty cells below to Y 2.
            var runner = new Rows("94440", "20000", "00000", "22222").Runner();
            Move(runner, Keys.Right, 24);
            Assert.Equal((3.0, 0.0), (runner.Position.X, runner.Position.Y));
            Move(runner, Keys.Down, 1);
            Move(runner, 30);
            Assert.Equal((3.0, 2.0), (runner.Position.X, runner.Position.Y));
        }

        [Fact]
        public void DiggingMeltsOnlyABrickWithRoomAbove()
        {
            // Z digs below-left at (1,1), which has open space above. X aims at (3,1), which lies
            // under the brick at (3,0), so it stays a brick and the runner stays at x=2.
            var rows = new Rows("00910", "21112", "22222");
            var runner = rows.Runner();
            Move(runner, Keys.Z, 1);
            Move(runner, 30);
            Assert.Equal(Block.DugBric, rows.Under(1, 1));

            Move(runner, Keys.X, 1);
            Move(runner, 30);
            Assert.Equal(Block.Bric, rows.Under(3, 1));
            Assert.Equal(2.0, runner.Position.X);
        }

        [Fact]
        public void DugHoleRefillsAfterItsTime()
        {
            // X digs (2,1); it is still dug 200 frames later and refilled by 300.
            var rows = new Rows("0900", "2212");
            var runner = rows.Runner();
            Move(runner, Keys.X, 1);
            Move(runner, 200);
            Assert.Equal(Block.DugBric, rows.Under(2, 1));
            Move(runner, 100);
            Assert.Equal(Block.Bric, rows.Under(2, 1));
        }

        [Fact]
        public void RunnerTakesGold()
        {
            // Sixteen frames of Right carry the runner over the gold at x=1, and the gold is gone
            // from that cell.
            var rows = new Rows("970", "222");
            var runner = rows.Runner();
            Move(runner, Keys.Right, 16);
            Assert.Equal(Block.Blank, rows.Under(1, 0));
        }

        [Fact]
        public void AllBricDiggerMeltsEveryBrick()
        {
            // Taking the item at x=1 digs even the bottom-row bricks that lie under concrete,
            // though a plain dig needs open space above.
            var rows = new Rows("9X0000", "211112", "222222", "011110");
            var runner = rows.Runner();
            Move(runner, Keys.Right, 8);
            Move(runner, 30);
            for (int x = 1; x < 5; x++)
            {
                Assert.Equal(Block.DugBric, rows.Under(x, 3));
            }
        }

        [Fact]
        public void RunningSpeedUpDoublesSpeedAndSnapsToItsGrid()
        {
            // Five plain steps from 2.0 reach 1.375. After the snap to 1.25, steps six and seven
            // give 1.0 and 0.75.
            var runner = new Rows("0=9", "222").Runner();
            // 1.375 で取ると 0.25 の格子の 1.25 に揃い、以後 0.25 ずつ進む
            Move(runner, Keys.Left, 7);
            Assert.Equal(0.75, runner.Position.X);
        }

        [Fact]
        public void DigSpeedUpHalvesDiggingTime()
        {
            // With the dig item taken at x=1, eleven frames after X already show (2,1) dug.
            var rows = new Rows("9:00", "2212");
            var runner = rows.Runner();
            Move(runner, Keys.Right, 8);
            Move(runner, Keys.X, 1);
            Move(runner, 11);
            Assert.Equal(Block.DugBric, rows.Under(2, 1));
        }
    }
}
