/*
 * Drives one enemy robot on a shared tile map. MoveOneStep is called once per tick with the
 * robot's position and sprite number. It lifts the robot's own mark off the map, then runs one of
 * three things: the wait and climb-out of a robot trapped in a hole, a fall, or a chase toward
 * _destination. At the end it writes Block.Robot back at the robot's new cell, and respawns the
 * robot above the top row when it ends inside brick or off the map. DoActionEvents picks up and
 * drops gold alongside, tracked in _hasGold, while DownSpeed and SetDefaultSpeed halve or reset
 * both speed and escape timing.
 */
using System;
using System.Collections.Generic;

namespace Ma.Game.Action.Logic.LodeRunner
{
    /// <summary>
    /// それとなく敵の追跡ロジック
    /// </summary>
    public class LodeRunnerRobotAlgorithm : LodeRunnerRule, IActionAlgorithm
    {

        /// <summary>
        /// Target to chase. While it is null, MoveOneStep returns the sprite number unchanged and
        /// touches neither the map nor the position.
        /// </summary>
        SpritePosition<double> _destination;

        /// <summary>
        /// Amount added to _escapingCounter per tick while trapped. The robot stays still until the
        /// counter passes 1.0, which takes about 92 ticks at this rate.
        /// </summary>
        static double DEFAULT_ESCAPING_STEP = 1.0 / 92;

        /// <summary>
        /// Set when a falling robot lands exactly on a DugBric cell. It clears when the climb-out
        /// finishes or the robot respawns. _escapeFromX and _escapeFromY hold that cell,
        /// _escapingCounter times the wait and _escapedCounter times the climb.
        /// </summary>
        bool _isCaptured;
        double _escapingStep = DEFAULT_ESCAPING_STEP;
        double _escapingCounter;
        int _escapeFromX;
        int _escapeFromY;
        /// <summary>
        /// Grows by _speed per tick once the wait is over. Up to 1.0 the robot climbs via Escape,
        /// up to 2.05 the hole counts as brick while it walks off, and beyond that the capture
        /// ends.
        /// </summary>
        double _escapedCounter;

        /// <summary>
        /// Lets the view read how far the trapped wait has gone: 0 right after capture, above 1.0
        /// once climbing starts.
        /// </summary>
        public double EscapingCounter
        {
            get
            {
                return this._escapingCounter;
            }
        }

        /// <summary>
        /// True while the robot carries gold. DoActionEvents sets it on pickup and clears it on a
        /// drop, and a respawn also clears it.
        /// </summary>
        bool _hasGold;

        public bool HasGold
        {
            get { return _hasGold; }
            set { _hasGold = value; }
        }

        #region IActionAlgorithm メンバ

        /// <summary>
        /// The map is shared. This class reads it, overlays Block.Robot on it and writes Bric and
        /// Gold into it.
        /// </summary>
        public LodeRunnerRobotAlgorithm(BlockMap<Block> stagemap)
        {
            _map = stagemap;
            _speed = DEFAULT_RUNNING_SPEED;
        }

        private LodeRunnerRobotAlgorithm()
        {
        }

        public void SetDestination(SpritePosition<double> dest)
        {
            _destination = dest;
        }

        public void SetSpeed(double speed)
        {
            _speed = speed;
        }

        /// <summary>
        /// Halves the movement speed and the escape step, but each only while it is still above
        /// 1/1024. Repeated calls therefore bottom out: the escape step goes 1/92, 1/184, 1/368,
        /// 1/736, 1/1472 and then stays.
        /// </summary>
        public void DownSpeed()
        {
            if (1.0 / 1024 < _speed) {
                _speed /= 2;
            }

            if (1.0 / 1024 < _escapingStep) {
                _escapingStep /= 2;
            }

        }

        /// <summary>
        /// Undoes any DownSpeed calls. The respawn path in MoveOneStep also calls it.
        /// </summary>
        public void SetDefaultSpeed()
        {
            _speed = DEFAULT_RUNNING_SPEED;
            _escapingStep = DEFAULT_ESCAPING_STEP;
        }

        /// <summary>
        /// One generator shared by every robot. It supplies respawn columns and heights and the
        /// gold pickup and drop chances.
        /// </summary>
        static Random _random = new Random();

        /// <summary>
        /// Moves the robot by editing currentPosition's X and Y and returns the sprite pattern to
        /// show. The order is: wait or escape if trapped, fall if unsupported, sidestep if
        /// isFalling reports one side open, then chase. An exception inside ends the step early,
        /// but the finally block still runs.
        /// </summary>
        public int MoveOneStep(SpritePosition<double> currentPosition, int oldChrNo)
        {
            int newChrNo = oldChrNo;
            Block savedBlock = Block.Blank;

            if (null == _destination) {
                return newChrNo;
            }

            try
            {
                // Lifts the robot's own mark so the checks below see the tiles underneath. The
                // finally block puts Block.Robot back wherever the robot ends up.
                _map.RestoreBlock((int)Math.Round(currentPosition.X), (int)Math.Round(currentPosition.Y));

                if (this._isCaptured)
                {
                    // Remembered so the finally block can put back whatever the hole held, since
                    // the second escape phase overwrites it with Bric for this tick only.
                    savedBlock = this._map[this._escapeFromX, this._escapeFromY];
                    this._escapingCounter += this._escapingStep;

                    // While waiting in the hole the robot neither moves nor changes pattern.
                    if (this._escapingCounter <= 1.0)
                    {
                        return newChrNo;
                    }

                    // First climb phase: Escape lifts the robot by _speed per tick until
                    // _escapedCounter passes 1.0, for example after 9 ticks at a speed of 1/8.
                    if (this._escapedCounter <= 1.0)
                    {
                        newChrNo = Escape(currentPosition, oldChrNo);
                        this._escapedCounter += this._speed;
                        return newChrNo;
                    }

                    // Second phase: the hole is filled with Bric for the rest of this tick, so the
                    // chase logic below treats it as solid ground and the robot walks away. The
                    // finally block restores the cell, and past 2.05 the capture ends.
                    if (this._escapedCounter <= 2.05)
                    {
                        this._map[this._escapeFromX, this._escapeFromY] = Block.Bric;
                    }
                    else
                    {
                        this._isCaptured = false;
                    }

                    // Still captured here, so the falling check below is skipped and control goes
                    // straight to the chase logic.
                    this._escapedCounter += this._speed;
                }

                if (!this._isCaptured)
                {
                    bool canGoLeft, canGoRight;
                    bool isLowerBlockBlank = isFalling(currentPosition, out canGoLeft, out canGoRight);

                    if (isLowerBlockBlank)
                    {
                        // 落下している場合

                        currentPosition.Y += this._speed;

                        // Falling frames cycle through 8 to 11, and numbers from 20 upward are
                        // mirrored around 39 so they cycle through 31 to 28. Example: old 9 gives
                        // ((10 % 4) + 8) = 10, and old 30 gives 39 − ((10 % 4) + 8) = 29.
                        if (20 <= oldChrNo)
                        {
                            newChrNo = 39 - (((39 - oldChrNo + 1) % 4) + 8);
                        }
                        else
                        {
                            newChrNo = ((oldChrNo + 1) % 4) + 8;
                        }

                        // The cell is checked only when Y lands exactly on a whole row, for
                        // example after 8 additions of a speed of 1/8. A DugBric in the cell just
                        // entered traps the robot and resets both escape counters.
                        if (0.0 == currentPosition.Y - Math.Truncate(currentPosition.Y))
                        {
                            Block block = this._map[(int)Math.Round(currentPosition.X), (int)currentPosition.Y];

                            if (Block.DugBric == block)
                            {
                                this._isCaptured = true;
                                this._escapingCounter = 0.0;
                                this._escapeFromX = (int)Math.Round(currentPosition.X);
                                this._escapeFromY = (int)currentPosition.Y;
                                this._escapedCounter = 0.0;
                            }
                        }

                        return newChrNo;
                    }
                    else if (canGoLeft)
                    {
                        // When not falling, an open left side is taken before any chase logic
                        // runs, and right is tried only if left is not open.
                        newChrNo = GoLeft(currentPosition, oldChrNo);
                        return newChrNo;
                    }
                    else if (canGoRight)
                    {
                        newChrNo = GoRight(currentPosition, oldChrNo);
                        return newChrNo;
                    }
                }

                // 追跡ロジック

                bool isStandingOnSameRoad = this.isStandingOnSameRoad(currentPosition);

                // On a clear straight run to the target, the robot moves horizontally toward its
                // X. An equal X goes left.
                if (isStandingOnSameRoad)
                {
                    // プレイヤーと同じ行の場合
                    if (currentPosition.X < this._destination.X)
                    {
                        newChrNo = GoRight(currentPosition, oldChrNo);
                    }
                    else
                    {
                        newChrNo = GoLeft(currentPosition, oldChrNo);
                    }
                    return newChrNo;
                }

                // Otherwise the robot picks among the vertical endpoints it can reach. First pass:
                // endpoints on the target's row nearest in X to the robot, with ties going to the
                // smaller X.
                SpritePosition<double>[] positions = GetAllPlacesToGo(currentPosition);
                int distance = int.MaxValue;
                SpritePosition<double> pos = new SpritePosition<double>(double.MaxValue, double.MaxValue);

                foreach (SpritePosition<double> posNow in positions)
                {
                    if ((int)this._destination.Y == (int)posNow.Y)
                    {
                        if (Math.Abs(posNow.X - currentPosition.X) < distance)
                        {
                            pos = posNow;
                            distance = (int)Math.Abs(posNow.X - currentPosition.X);
                        }
                        else if (Math.Abs(posNow.X - currentPosition.X) == distance && posNow.X < pos.X)
                        {
                            pos = posNow;
                            distance = (int)Math.Abs(posNow.X - currentPosition.X);
                        }
                    }
                }
                // The robot heads for the chosen endpoint horizontally first. Once in its column,
                // it goes down if the endpoint is at or below its Y and up otherwise, since
                // falling adds to Y.
                if (int.MaxValue != distance)
                {
                    if (currentPosition.X < pos.X)
                    {
                        newChrNo = GoRight(currentPosition, oldChrNo);
                    }
                    else if (pos.X < currentPosition.X)
                    {
                        newChrNo = GoLeft(currentPosition, oldChrNo);
                    }
                    else if (currentPosition.Y <= pos.Y)
                    {
                        newChrNo = GoDown(currentPosition, oldChrNo);
                    }
                    else
                    {
                        newChrNo = GoUp(currentPosition, oldChrNo);
                    }
                    return newChrNo;
                }

                // Second pass, reached only when no endpoint lies on the target's row: endpoints
                // above the target (smaller Y), smallest row gap first. On a tie an endpoint in
                // the robot's own column wins, otherwise the smaller X, unless the current pick is
                // already in the robot's column.
                distance = int.MaxValue;
                foreach (SpritePosition<double> posNow in positions)
                {
                    if ((int)posNow.Y < this._destination.Y)
                    {
                        if ((int)(this._destination.Y - posNow.Y) < distance)
                        {
                            pos = posNow;
                            distance = (int)Math.Abs(this._destination.Y - posNow.Y);
                        }
                        else if ((int)(this._destination.Y - posNow.Y) == distance)
                        {
                            if (posNow.X == currentPosition.X)
                            {
                                pos = posNow;
                            }
                            else if (pos.X != currentPosition.X && posNow.X < pos.X)
                            {
                                pos = posNow;
                            }
                        }
                    }
                }

                // Third pass, run only if nothing lies above the target: endpoints below it, with
                // the same tie rules.
                if (int.MaxValue == distance)
                {
                    foreach (SpritePosition<double> posNow in positions)
                    {
                        if (_destination.Y < (int)posNow.Y)
                        {
                            if ((int)(posNow.Y - _destination.Y) < distance)
                            {
                                pos = posNow;
                                distance = (int)Math.Abs(posNow.Y - this._destination.Y);
                            }
                            else if ((int)(posNow.Y - _destination.Y) == distance)
                            {
                                if (posNow.X == currentPosition.X)
                                {
                                    pos = posNow;
                                }
                                else if (pos.X != currentPosition.X && posNow.X < pos.X)
                                {
                                    pos = posNow;
                                }
                            }
                        }
                    }

                }

                // With no endpoint at all, control falls to the end. The old pattern is returned
                // and the position is left as is unless the finally block respawns the robot.
                if (int.MaxValue != distance)
                {
                    if (currentPosition.X < pos.X)
                    {
                        newChrNo = GoRight(currentPosition, oldChrNo);
                    }
                    else if (pos.X < currentPosition.X)
                    {
                        newChrNo = GoLeft(currentPosition, oldChrNo);
                    }
                    else if (currentPosition.Y <= pos.Y)
                    {
                        newChrNo = GoDown(currentPosition, oldChrNo);
                    }
                    else
                    {
                        newChrNo = GoUp(currentPosition, oldChrNo);
                    }
                    return newChrNo;
                }
            }
            catch
            {
            }
            finally
            {
                // Puts back the hole cell saved at the start of the tick, undoing the temporary
                // Bric, so the hole survives between ticks.
                if (this._isCaptured)
                {
                    this._map[this._escapeFromX, this._escapeFromY] = savedBlock;
                }

                Block block = this._map[(int)Math.Round(currentPosition.X), (int)Math.Round(currentPosition.Y)];
                int xx = (int)Math.Round(currentPosition.X);
                int yy = (int)Math.Round(currentPosition.Y);

                // Negative Y does not count as outside, because respawned robots start at Y −5 to
                // −2.
                bool isOutOfMap = ((xx < 0) || (this._map.XLength <= xx) || (this._map.YLength <= yy));

                // Ending inside Bric or off the map respawns the robot. Carried gold is cleared
                // without being put back on the map, the speeds reset, and the robot is placed
                // above a column.
                if ((Block.Bric == block) || isOutOfMap)
                {
                    this._hasGold = false;
                    this._isCaptured = false;
                    this.SetDefaultSpeed();
                    // The start column is 1 to XLength−3, since Next's upper bound is exclusive.
                    // The loop then moves right, wrapping from XLength−1 back to 1, until row 0
                    // there is Blank, Ladder or ExtraLadder. Example: XLength 28, start 26
                    // blocked, next 27 wraps to 1.
                    currentPosition.X = _random.Next(1, this._map.XLength - 2);

                    for (int ii = 1; ii < this._map.XLength; ii++)
                    {
                        if ((Block.Blank == this._map[(int)currentPosition.X, 0])
                        || (Block.Ladder == this._map[(int)currentPosition.X, 0])
                        || (Block.ExtraLadder == this._map[(int)currentPosition.X, 0]))
                        {
                            // ブロックがスペースか、梯子
                            // ループの終了
                            break;
                        }
                        currentPosition.X += 1;
                        if ((this._map.XLength - 1) <= (int)currentPosition.X)
                        {
                            currentPosition.X = 1;
                        }
                    }

                    // Next(−5, −1) gives −5 to −2, so the robot re-enters above row 0.
                    currentPosition.Y = _random.Next(-5, -1);
                    currentPosition.X = Math.Truncate(currentPosition.X);
                }

                // Marks the robot's final cell so map checks such as those in isStandingOnSameRoad
                // see it.
                this._map[(int)Math.Round(currentPosition.X), (int)Math.Round(currentPosition.Y)] = Block.Robot;
            }

            return newChrNo;
        }

        /// <summary>
        /// True only if the target sits exactly on a row, the robot's rounded row equals it, and
        /// every column between them is passable. A column fails when the cell below is none of the
        /// listed supports and the cell itself is not a ladder, bar, robot or runner. Example:
        /// robot at X 3.5 and target at X 7 checks columns 4 to 7.
        /// </summary>
        protected bool isStandingOnSameRoad(SpritePosition<double> currentPosition)
        {
            int fromX, toX;
            int currentLineY = (int)Math.Round(currentPosition.Y);
            // 目標が行の途中にいる場合、
            // 同じラインにいてもそのラインにいないと判断する。
            if (0.0 < (this._destination.Y - Math.Truncate(this._destination.Y)))
            {
                return false;
            }

            if (currentLineY != this._destination.Y)
            {
                return false;
            }

            if (this._destination.X < currentPosition.X)
            {
                fromX = (int)Math.Ceiling(this._destination.X);
                toX = (int)Math.Floor(currentPosition.X);
            }
            else
            {
                fromX = (int)Math.Ceiling(currentPosition.X);
                toX = (int)Math.Floor(this._destination.X);
            }

            bool isFootBlockBlank = true;
            for (int xx = fromX; xx <= toX; xx++)
            {
                Block footBlock = this._map[xx, currentLineY + 1];

                if ((Block.Bric != footBlock)
                && (Block.Concrete != footBlock)
                && (Block.Ladder != footBlock)
                && (Block.Bar != footBlock)
                && (Block.Gold != footBlock)
                && (Block.Robot != footBlock)
                && (Block.DugBric != footBlock))
                {
                    Block block = this._map[xx, currentLineY];

                    if ((Block.Ladder != block)
                    && (Block.Bar != block)
                    && (Block.Robot != block)
                    && (Block.Runner != block))
                    {
                        isFootBlockBlank = false;
                        break;
                    }
                }
            }

            return isFootBlockBlank;
        }

        /// <summary>
        /// First collects the walkable cells of the robot's row, scanning left to column 1 and
        /// right to XLength−2. A scan stops before Bric or Concrete, or after including a cell with
        /// Blank below that is not a ladder or bar. Only the climb and drop endpoints found from
        /// those cells are returned, not the row cells themselves.
        /// </summary>
        protected SpritePosition<double>[] GetAllPlacesToGo(SpritePosition<double> currentPosition)
        {
            List<SpritePosition<double>> standingPlaces = new List<SpritePosition<double>>();
            List<SpritePosition<double>> availableDestinations = new List<SpritePosition<double>>();
            int xx = (int)Math.Round(currentPosition.X);
            int yy = (int)Math.Round(currentPosition.Y);

            // 左に移動
            for (int ii = xx; 1 <= ii; --ii)
            {
                Block block = this._map[ii, yy];
                Block footBlock = this._map[ii, yy + 1];

                if ((Block.Bric == block) || (Block.Concrete == block))
                {
                    break;
                }
                else if ((Block.Blank == footBlock) && (Block.Ladder != block) && (Block.Bar != block))
                {
                    SpritePosition<double> position = new SpritePosition<double>(ii, yy);
                    standingPlaces.Add(position);
                    break;
                }
                else
                {
                    SpritePosition<double> position = new SpritePosition<double>(ii, yy);
                    standingPlaces.Add(position);
                }
            }

            // 右に移動
            for (int ii = xx + 1; ii < this._map.XLength - 1; ++ii)
            {
                Block block = this._map[ii, yy];
                Block footBlock = this._map[ii, yy + 1];

                if ((Block.Bric == block) || (Block.Concrete == block))
                {
                    break;
                }
                else if ((Block.Blank == footBlock) && (Block.Ladder != block) && (Block.Bar != block))
                {
                    SpritePosition<double> position = new SpritePosition<double>(ii, yy);
                    standingPlaces.Add(position);
                    break;
                }
                else
                {
                    SpritePosition<double> position = new SpritePosition<double>(ii, yy);
                    standingPlaces.Add(position);
                }
            }

            int standingPlacesCount = standingPlaces.Count;

            // 梯子移動可能リストアップ
            // 上に移動
            for (int ii = 0; ii < standingPlacesCount; ++ii)
            {
                int x = (int)standingPlaces[ii].X;
                int y = (int)standingPlaces[ii].Y - 1;

                // Climbs while the cell being left (y + 1) is a Ladder. y is recorded where the
                // ladder ends, where a bar is beside it, or where either side has ladder, brick,
                // concrete or dug brick one row down to step onto.
                for (; (Block.Ladder == this._map[x, y + 1]) && (0 <= y); --y)
                {
                    if ((Block.Ladder != this._map[x, y])
                        || (Block.Bar == this._map[x - 1, y])
                        || (Block.Bar == this._map[x + 1, y])
                        || (Block.Ladder == this._map[x - 1, y + 1])
                        || (Block.Bric == this._map[x - 1, y + 1])
                        || (Block.Concrete == this._map[x - 1, y + 1])
                        || (Block.DugBric == this._map[x - 1, y + 1])
                        || (Block.Ladder == this._map[x + 1, y + 1])
                        || (Block.Bric == this._map[x + 1, y + 1])
                        || (Block.Concrete == this._map[x + 1, y + 1])
                        || (Block.DugBric == this._map[x + 1, y + 1]))
                    {
                        SpritePosition<double> position = new SpritePosition<double>(x, y);
                        availableDestinations.Add(position);
                    }
                }
            }

            // 下に移動
            for (int ii = 0; ii < standingPlacesCount; ++ii)
            {
                int x = (int)standingPlaces[ii].X;
                int y = (int)standingPlaces[ii].Y + 1;
                // Drops down the column until solid ground or the second-to-last row. A cell
                // directly above Bric, Concrete or DugBric is a landing and is always recorded.
                for (; (Block.Bric != this._map[x, y])
                && (Block.Concrete != this._map[x, y])
                && (Block.DugBric != this._map[x, y])
                && (y < this._map.YLength - 1); ++y)
                {
                    if ((Block.Bric == this._map[x, y + 1])
                    || (Block.Concrete == this._map[x, y + 1])
                    || (Block.DugBric == this._map[x, y + 1]))
                    {
                        SpritePosition<double> position = new SpritePosition<double>(x, y);
                        availableDestinations.Add(position);
                    }
                    else
                    {
                        Block block = this._map[x, y];
                        Block rightFootBlock = this._map[x + 1, y + 1];
                        Block leftFootBlock = this._map[x - 1, y + 1];
                        // Other cells on the way down count only at or below the target's row.
                        // They must also be a ladder, bar, pitfall, gold or dug brick, with
                        // footing at either side or a bar on the left, so the robot can leave the
                        // column there.
                        if ((int)this._destination.Y <= y)
                        {
                            if ((Block.Ladder == block)
                            || (Block.Bar == block)
                            || (Block.Pitfall == block)
                            || (Block.Gold == block)
                            || (Block.DugBric == block))
                            {
                                if ((Block.Bric == rightFootBlock)
                                || (Block.Concrete == rightFootBlock)
                                || (Block.Ladder == rightFootBlock)
                                || (Block.Bar == rightFootBlock)
                                || (Block.Bric == leftFootBlock)
                                || (Block.Concrete == leftFootBlock)
                                || (Block.Ladder == leftFootBlock)
                                || (Block.Bar == this._map[x - 1, y]))
                                {
                                    SpritePosition<double> position = new SpritePosition<double>(x, y);
                                    availableDestinations.Add(position);
                                }
                            }
                        }
                    }
                }
            }

            SpritePosition<double>[] destinations = new SpritePosition<double>[availableDestinations.Count];
            availableDestinations.CopyTo(destinations);

            return destinations;
        }

        /// <summary>
        /// アクションイベント
        /// </summary>
        /// <param name="currentPosition"></param>
        /// <param name="fromJustPosition"></param>
        /// <param name="toJustPosition"></param>
        /// <param name="justPosition"></param>
        public int DoActionEvents(
            SpritePosition<double> currentPosition,
            bool fromJustPosition,
            bool toJustPosition,
            SpritePosition<double> justPosition)
        {
            // Returns 1 when gold was picked up in this call, else 0. Pickup is tried only on the
            // call where the robot arrives exactly on a cell while carrying nothing.
            int numberOfGetGold = 0;

            int xx = (int)Math.Truncate(currentPosition.X);
            int yy = (int)Math.Truncate(currentPosition.Y);

            // 金塊
            #region 金塊アクション
            if (toJustPosition && !fromJustPosition) {
                if (!this._hasGold) {
                    // ブロック上書き要求発行
                    this._map.RestoreBlock(xx, yy);

                    // 次のマス目のブロックを取得
                    Block block = this._map[xx, yy];

                    // 次の判定マス目で自分自身のブロックを上書き
                    this._map.SetBlock(xx, yy, Block.Robot);

                    // Next(1, 100) returns 1 to 99, so 80 of the 99 outcomes take the gold. The
                    // gold is erased permanently and the robot overlay is applied again.
                    if (Block.Gold == block) {
                        int rnd = _random.Next(1, 100);
                        if (rnd <= 80) {
                            this._map.SetBlockPermanently(xx, yy, Block.Blank);
                            this._map.SetBlock(xx, yy, Block.Robot);
                            this._hasGold = true;
                            numberOfGetGold++;
                        }
                    }
                }
            }
            #endregion

            // ドロップ演出用フラグ
            bool isDrop = false;
            // ブロック退避用
            if (this._hasGold) {
                Block savedBlock = Block.Blank;

                // Leaving a cell while carrying gold: the overlay at the cell just left is saved,
                // lifted to read the tile beneath, and applied again. On Blank ground while not
                // falling, 5 of 99 outcomes drop the gold there.
                if (fromJustPosition && !toJustPosition) {
                    xx = (int)Math.Truncate(justPosition.X);
                    yy = (int)Math.Truncate(justPosition.Y);

                    // 前のマス目のブロックを保存
                    savedBlock = this._map[xx, yy];
                    // 同じ位置で判定ができないので
                    // ブロック上書きを非とする
                    this._map.RestoreBlock(xx, yy);

                    // 次のマス目のブロックを取得
                    Block block = this._map[xx, yy];
                    Block blockDown = this._map[xx, yy + 1];

                    // ブロック上書き要求発行
                    this._map.SetBlock(xx, yy, savedBlock);

                    if ((Block.Blank == block) && !this.isFalling(currentPosition)) {

                        int rndDrop = _random.Next(1, 100);
                        if (rndDrop <= 5) {
                            // ドロップ発生用
                            isDrop = true;
                        }
                    }

                }
                else if (this.isFalling(currentPosition)) {
                    // ブロック上書き要求を消去
                    xx = (int)Math.Truncate(currentPosition.X);
                    yy = (int)Math.Truncate(currentPosition.Y);

                    // 前のマス目のブロックを保存
                    // savedBlock に保存されているブロックに対して
                    // 上書き要求
                    savedBlock = this._map[xx, yy];
                    // 同じ位置で判定ができないので
                    // ブロック上書きを非とする
                    this._map.RestoreBlock(xx, yy);

                    // 次のマス目のブロックを取得
                    Block block = this._map[xx, yy];
                    Block blockDown = this._map[xx, yy + 1];

                    // ブロック上書き要求発行
                    this._map.SetBlock(xx, yy, savedBlock);

                    // While falling, the gold is always dropped when the current cell is Blank and
                    // the one below is DugBric.
                    if ((Block.DugBric == blockDown) && (Block.Blank == block)) {
                        isDrop = true;
                    }
                }

                // Writes Gold permanently at the chosen cell, then applies the saved overlay on
                // top again.
                if (isDrop) {
                    this._map.SetBlockPermanently(xx, yy, Block.Gold);
                    this._map.SetBlock(xx, yy, savedBlock);
                    this._hasGold = false;
                }
            }

            return numberOfGetGold;
        }

        /// <summary>
        /// Lifts the trapped robot by one _speed step. The hole is briefly made a Ladder so CanGo
        /// judges the move as a climb, then restored. The first call (_escapedCounter 0) moves up
        /// even if CanGo refuses. Climb frames are 12 to 15, or 27 to 24 for numbers 20 and up; for
        /// example old 13 gives 14.
        /// </summary>
        protected int Escape(SpritePosition<double> currentPosition, int oldChrNo)
        {
            int newChrNo = oldChrNo;
            Block savedBlock = this._map[this._escapeFromX, this._escapeFromY];

            this._map[this._escapeFromX, this._escapeFromY] = Block.Ladder;

            bool isUpable = this.CanGo(currentPosition.X, currentPosition.Y, 0, -this._speed);

            this._map[this._escapeFromX, this._escapeFromY] = savedBlock;

            if (isUpable || (0.0 == this._escapedCounter))
            {
                currentPosition.Y -= this._speed;

                if (20 <= oldChrNo) {
                    newChrNo = 39 - (((39 - oldChrNo + 1) % 4) + 12);
                }
                else {
                    newChrNo = ((oldChrNo + 1) % 4) + 12;
                }
            }

            return newChrNo;
        }
        #endregion

    }
}
