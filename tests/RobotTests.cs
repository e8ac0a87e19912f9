/*
 * Moves a runner and one robot made from digit rows without any GameScreen. Each step moves the
 * runner, aims the robot at the runner's new position, and then moves the robot. The robot's
 * random is fixed at 50 for every test and restored on Dispose. Keys held during a step reach the
 * runner through the shared key list.
 */
using System;
using Microsoft.Xna.Framework.Input;
using Ma.Game.Action.Logic.LodeRunner;
using Xunit;

namespace Ma.Game.LR.Tests
{
    /// <summary>
    /// LodeRunnerRobotAlgorithm で動く RobotCharacter を GameScreen と同じ順でランナーと動かすテスト
    /// </summary>
    [Collection("game")]
    public class RobotTests : IDisposable
    {
        private readonly FixedRobotRandom _random = new FixedRobotRandom();

        public void Dispose()
        {
            _random.Dispose();
            Play.Keys.Clear();
        }

        private static void Step(RunnerCharacter runner, RobotCharacter robot)
        {
            runner.Move();
            robot.MoveTo(runner.Position);
            robot.Move();
        }

        /// <summary>
        /// Steps until the condition holds, for at most max frames, then fails if it still does not
        /// hold; returns the number of steps taken.
        /// </summary>
        private static int StepUntil(RunnerCharacter runner, RobotCharacter robot, Func<bool> condition, int max = 500)
        {
            int frames = 0;
            while (!condition() && frames < max)
            {
                Step(runner, robot);
                frames++;
            }
            Assert.True(condition());
            return frames;
        }

        /// <summary>
        /// The key is held for exactly one step, so Z or X makes the runner dig during that step
        /// only.
        /// </summary>
        private static void Dig(RunnerCharacter runner, RobotCharacter robot, Keys key)
        {
            Play.Hold(key);
            Step(runner, robot);
            Play.Release(key);
        }

        [Fact]
        public void RobotChasesRunnerUpALadder()
        {
            // The robot at the lower left can reach the runner's top row only by the ladder coded
            // 3 in column 6. Reaching Y 0 beyond X 6.5 shows it climbed.
            var rows = new Rows("00000009", "22222232", "80000030", "22222222");
            var runner = rows.Runner();
            var robot = rows.Robot();
            StepUntil(runner, robot, () => robot.Position.Y == 0.0 && 6.5 < robot.Position.X);
        }

        [Fact]
        public void RobotCarriesGoldItWalksOver()
        {
            var rows = new Rows("870009", "222222");
            var runner = rows.Runner();
            var robot = rows.Robot();
            // Walking right from x=0 past the gold at x=1, the robot picks it up with the fixed
            // random value, and the cell is left blank.
            StepUntil(runner, robot, () => 3.0 <= robot.Position.X);
            Assert.True(robot.HasGold);
            Assert.Equal(Block.Blank, rows.Under(1, 0));
        }

        [Fact]
        public void RobotInHoleDropsGoldAndClimbsOutBeforeRefill()
        {
            // Z digs to the left of the runner at x=4, opening (3,1); the robot takes the gold at
            // x=1 on its way and falls into that hole.
            var rows = new Rows("870090", "211112", "222222");
            var runner = rows.Runner();
            var robot = rows.Robot();
            Dig(runner, robot, Keys.Z);

            StepUntil(runner, robot, () => robot.Position.Y == 1.0);
            Assert.Equal(3.0, robot.Position.X);
            Assert.False(robot.HasGold);
            // In the hole the robot no longer holds the gold, which is left in the cell above it.
            Assert.Equal(Block.Gold, rows.Under(3, 0));

            int frames = StepUntil(runner, robot, () => robot.Position.Y == 0.0);
            // Climbing out takes between 92 and 200 steps, and the cell below is still dug, so the
            // robot left before the brick came back.
            Assert.InRange(frames, 92, 200);
            Assert.Equal(Block.DugBric, rows.Under(3, 1));
        }

        [Fact]
        public void RobotDiesInRefilledHoleAndComesBackAtTop()
        {
            // The long row brings the robot to the hole at x=15 late in the hole's open time, so
            // the brick refills over it.
            var rows = new Rows("87000000000000009000", "21111111111111111222", "22222222222222222222");
            var runner = rows.Runner();
            var robot = rows.Robot();
            Dig(runner, robot, Keys.Z);

            StepUntil(runner, robot, () => robot.Position.Y == 1.0);
            Assert.Equal(15.0, robot.Position.X);
            Assert.Equal(Block.Gold, rows.Under(15, 0));

            // After the refill the robot is at X 17 with a negative Y and without the gold, which
            // stays at (15,0).
            StepUntil(runner, robot, () => robot.Position.Y < 0);
            Assert.Equal(Block.Bric, rows.Under(15, 1));
            Assert.Equal(17.0, robot.Position.X);
            Assert.False(robot.HasGold);
        }
    }
}
