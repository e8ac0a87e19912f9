/*
 * Checks a block map built from digit rows: a cell overwritten and then restored, permanent writes
 * that change what a cell is restored to, items kept on their own layer apart from blocks, and
 * out-of-range reads and writes.
 */
using Ma.Game.Action.Logic.LodeRunner;
using Xunit;

namespace Ma.Game.LR.Tests
{
    public class BlockMapTests
    {
        [Fact]
        public void RestoreBlockGoesBackToBackupOrPermanentBlockAndItemsStandApart()
        {
            // The rows "01" and "23" give a 2 by 2 map, with the block coded 0 at (0,0) and the
            // block coded 3 at (1,1).
            var map = new Rows("01", "23").Map;

            map[0, 0] = Block.Runner;
            map.RestoreBlock(0, 0);
            Assert.Equal(Block.Blank, map[0, 0]);

            // SetBlockPermanently changes the block that RestoreBlock goes back to, so the Robot
            // written over it afterwards is undone to DugBric rather than to the block from the
            // rows.
            map.SetBlockPermanently(1, 0, Block.DugBric);
            map[1, 0] = Block.Robot;
            map.RestoreBlock(1, 0);
            Assert.Equal(Block.DugBric, map[1, 0]);

            // The item placed at (1,1) leaves the ladder there in place, so GetItem and the
            // indexer report different layers for the same cell.
            map.SetItem(1, 1, Block.RobotSpeedDown);
            Assert.Equal(Block.RobotSpeedDown, map.GetItem(1, 1));
            Assert.Equal(Block.Ladder, map[1, 1]);

            // 範囲外への設定は無視され、範囲外の取得は既定値（空白）
            map[2, 0] = Block.Bric;
            map.SetItem(-1, 0, Block.Gold);
            map.SetBlockPermanently(0, 2, Block.Bric);
            Assert.Equal(Block.Blank, map[2, 0]);
            Assert.Equal(Block.Blank, map.GetItem(-1, 0));
            Assert.Equal(Block.Blank, map[0, 2]);
        }
    }
}
