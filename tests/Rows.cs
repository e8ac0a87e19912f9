/*
 * Builds a block map from strings, one per row, casting each digit to a Block and placing letters
 * and signs as items on their own layer. The finished map is backed up so RestoreBlock can return
 * any cell to its starting block. The rows are kept so the runner ('9') and robot ('8') can be
 * found, and their cells are left unset. FixedRobotRandom swaps the robot algorithm's static
 * random by reflection and puts the saved one back on Dispose.
 */
using System;
using Ma.Game.Action.Logic;
using Ma.Game.Action.Logic.LodeRunner;

namespace Ma.Game.LR.Tests
{
    /// <summary>
    /// stagemap.xml と同じ凡例の行からマップとキャラクタを作るテスト用の手段
    /// </summary>
    internal sealed class Rows
    {
        public readonly BlockMap<Block> Map;
        private readonly string[] _rows;

        public Rows(params string[] rows)
        {
            _rows = rows;
            // The width is taken from the first row, so all rows are meant to share its length.
            Map = new BlockMap<Block>(rows[0].Length, rows.Length);
            for (int y = 0; y < rows.Length; y++)
            {
                for (int x = 0; x < rows[y].Length; x++)
                {
                    switch (rows[y][x])
                    {
                        case 'X': Map.SetItem(x, y, Block.AllBricDigger); break;
                        case '=': Map.SetItem(x, y, Block.RunnerRunningSpeedUp); break;
                        case ':': Map.SetItem(x, y, Block.RunnerDigSpeedUp); break;
                        case '@': Map.SetItem(x, y, Block.RobotSpeedDown); break;
                        // Character cells are left at the map's default, since the runner and
                        // robot are made separately by Runner and Robot.
                        case '8': case '9': break;
                        // Any other character becomes the Block whose value is its distance from
                        // '0'; for example '3' gives 3, which BlockMapTests shows is Ladder.
                        default: Map[x, y] = (Block)(rows[y][x] - '0'); break;
                    }
                }
            }
            // Backing up after filling makes this layout the one RestoreBlock returns to.
            Map.Backup();
        }

        private (int X, int Y) Find(char c)
        {
            // Scans rows from the top and returns the first match, and throws if the character
            // appears nowhere.
            for (int y = 0; y < _rows.Length; y++)
                if (0 <= _rows[y].IndexOf(c))
                    return (_rows[y].IndexOf(c), y);
            throw new ArgumentException(c.ToString());
        }

        public RunnerCharacter Runner()
        {
            var (x, y) = Find('9');
            return new RunnerCharacter(x, y, new RunnerAlgorithm(Map), null);
        }

        public RobotCharacter Robot()
        {
            var (x, y) = Find('8');
            var algorithm = new LodeRunnerRobotAlgorithm(Map);
            // A speed of 0.0625 is half the 0.125 cells per frame at which the runner moves in
            // RunnerTests.
            algorithm.SetSpeed(0.0625);
            return new RobotCharacter(x, y, algorithm, null);
        }

        /// <summary>この位置の本来のブロック（キャラクタの上書きを除いたもの）</summary>
        public Block Under(int x, int y)
        {
            // Reads the saved block by restoring the cell and reading it, then writes back what
            // was shown, so the map is left unchanged.
            Block shown = Map[x, y];
            Map.RestoreBlock(x, y);
            Block block = Map[x, y];
            Map[x, y] = shown;
            return block;
        }
    }
}

namespace Ma.Game.LR.Tests
{
    /// <summary>
    /// ロボットの乱数を常に同じ値（範囲内に収めて）を返すものに差し替え、Dispose で元に戻すテスト用の手段。
    /// 50 なら金塊は拾う（80 以下）が、歩いて落とす（5 以下）ことはない。
    /// </summary>
    internal sealed class FixedRobotRandom : Random, IDisposable
    {
        /// <summary>
        /// Every robot algorithm reads this one static field, so swapping it fixes the random for
        /// all robots at once.
        /// </summary>
        private static readonly System.Reflection.FieldInfo _field = typeof(LodeRunnerRobotAlgorithm)
            .GetField("_random", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);

        private readonly int _value;
        /// <summary>
        /// Field initializers run before the constructor body, so this saves the previous random
        /// before the constructor replaces it.
        /// </summary>
        private readonly object _saved = _field.GetValue(null);

        public FixedRobotRandom(int value = 50)
        {
            _value = value;
            _field.SetValue(null, this);
        }

        /// <summary>
        /// Only Next(min, max) is overridden, and the value is clamped into min to max-1; for
        /// example, 50 with Next(0, 10) gives 9.
        /// </summary>
        public override int Next(int minValue, int maxValue) => Math.Clamp(_value, minValue, maxValue - 1);

        public void Dispose() => _field.SetValue(null, _saved);
    }
}
