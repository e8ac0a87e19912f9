/*
 * Holds the counters, step sizes and grid cell of one block being melted and restored.
 */
using System;

namespace Ma.Game.Action.Logic.LodeRunner
{
    public class MeltingBlockInfo
    {
        public double MeltingCounter;
        public double MeltingStep;
        public double RestoringCounter;
        public double RestoringStep;
        public int X;
        public int Y;
    }
}
