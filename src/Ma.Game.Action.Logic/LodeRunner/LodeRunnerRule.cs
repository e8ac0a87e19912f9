/*
 * Moves a sprite over a block grid indexed [column, row], with rows growing downward, by _speed
 * blocks per call. GoRight, GoLeft, GoUp and GoDown ask CanGo whether the target cell is passable,
 * change the caller's SpritePosition in place, and return the next frame number, or the old one
 * when nothing moves. After a horizontal move they ask isFalling and drop one step when nothing
 * holds the sprite. When the sprite sits between rows or columns, input on one axis is handed to
 * the move that realigns it on the other axis. CanGo briefly rewrites runner-marker cells in the
 * shared _map.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Ma.Game.Action.Logic.LodeRunner
{
    /// <summary>
    /// 出現キャラのゲームルールを提供します。
    /// </summary>
    public abstract class LodeRunnerRule
    {
        /// <summary>
        /// 0.0625 is 2^-4, so steps add exactly in binary and 16 of them land a coordinate exactly
        /// on a whole number, which tests such as Y == Math.Truncate(Y) rely on.
        /// </summary>
        protected static double DEFAULT_RUNNING_SPEED = 0.0625;
        protected double _speed = DEFAULT_RUNNING_SPEED;

        /// <summary>
        /// 処理に使用する現時点でのブロック情報。
        /// </summary>
        protected BlockMap<Block> _map;

        /// <summary>
        /// 指定した位置に居る場合に落下するかどうかを判定します。
        /// </summary>
        /// <param name="currentPosition">調べる現在位置。</param>
        /// <returns>落下する場合は true。</returns>
        protected bool isFalling(SpritePosition<double> currentPosition)
        {
            bool mustGoLeftToFall, mustGoRightToFall;
            return isFalling(currentPosition, out mustGoLeftToFall, out mustGoRightToFall);
        }   // isFalling

        /// <summary>
        /// 指定した位置に居る場合に落下するかどうかを判定します。
        /// </summary>
        /// <param name="currentPosition">調べる現在位置。</param>
        /// <returns>落下する場合は true。</returns>
        protected bool isFalling(SpritePosition<double> currentPosition, out bool mustGoLeftToFall, out bool mustGoRightToFall)
        {
            // The hints are set only when X is between columns, Y is on a row, and footing lies
            // under exactly one of the two columns.
            mustGoLeftToFall = false;
            mustGoRightToFall = false;

            // 上のブロックが梯子だった場合を考慮しながら接地判定
            if (currentPosition.Y < 0)
            {
                // 画面最上端で梯子ならゴールした
                if ((- 0.5) <= currentPosition.Y
                    && _map[(int)currentPosition.X, 0] == Block.Ladder)
                {
                    // Above the map, a Y from -0.5 up to 0 over a ladder in row 0 does not fall,
                    // e.g. Y = -0.25; Y = -0.75, or a position with no ladder there, falls.
                    return false;
                }

                return true;
            }

            // X座標判定
            if (0 < currentPosition.X - Math.Truncate(currentPosition.X))
            {
                // X between columns: e.g. X = 3.25, Y = 5 gives columns 3 and 4 and row 6 below.
                int firstX = (int)Math.Truncate(currentPosition.X);
                int secondX = firstX + 1;
                int firstY = (int)currentPosition.Y + 1;

                Block first = _map[firstX, firstY];
                Block second = _map[secondX, firstY];

                bool foundFirst = false;
                bool foundSecond = false;

                // A fraction of exactly 0.5 counts as nearer the right.
                bool isNearLeft = currentPosition.X - firstX < 0.5;     // 左側のブロックに近いか

                // 少しずらしているブロックの上にしゃがんだ時
                Block firstUp = _map[firstX, (int)currentPosition.Y];
                // These are the current-row cells of both columns, used to detect hanging on a
                // ladder or bar.
                Block secondUp = _map[secondX, (int)currentPosition.Y];

                // まず、2Y座標判定
                if (0 < currentPosition.Y - Math.Truncate(currentPosition.Y))
                {
                    // Y座標のブロックからどちらかの右下1ドットしか離れていない
                    // 1ドットずらしのXX座標のどちらかが
                    // 梯子か迷惑ロボットの時は落下しない
                    if (Block.Ladder == first
                        || Block.Robot == first
                        || Block.Ladder == second
                        || Block.Robot == second)
                    {
                        // Both axes off-grid: only a ladder or robot below either column holds the
                        // sprite; any other block there reports falling.
                        return false;
                    }

                    return true;

                }   // 2Y座標判定

                // 足場があるかだけの判定
                if (Block.Bric == first
                    || Block.Concrete == first
                    || Block.Ladder == first
                    || Block.Robot == first)
                {
                    foundFirst = true;
                }
                if (Block.Bric == second
                    || Block.Concrete == second
                    || Block.Ladder == second
                    || Block.Robot == second)
                {
                    foundSecond = true;
                }

                // 足場ブロックが見つかった判定
                if (foundFirst || foundSecond)
                {
                    // 1ドットずらした位置にいないが、足場となるブロックがある場合に、
                    // しゃがめるなら落ちないで向きだけ修正する判断
                    if (!foundFirst && isNearLeft != false && Block.Ladder != firstUp && Block.Bar != firstUp)
                    {
                        // E.g. X = 3.25 with Bric under column 4, nothing under column 3, and no
                        // ladder or bar in column 3's current cell sets mustGoLeftToFall.
                        mustGoLeftToFall = true;
                    }
                    else if (!foundSecond && isNearLeft == false && Block.Ladder != secondUp && Block.Bar != secondUp)
                    {
                        mustGoRightToFall = true;
                    }

                    // This reports not falling even when a hint is set; the drop into the gap
                    // happens only if a caller acts on the hints.
                    return false;
                }   // 足場ブロックが見つかった判定

                // 足場ブロックは見つかっていないが1ドットずらした位置かつ
                // 梯子かバーにつかまっている
                if (Block.Ladder == firstUp
                    || Block.Bar == firstUp
                    || Block.Ladder == secondUp
                    || Block.Bar == secondUp)
                {
                    // Otherwise there is no footing and no ladder or bar in either column; the
                    // checks below reuse the left column, (int)X, so they end in true.
                    return false;
                }

            }   // XX座標判定   1ドットずらし

            // 直接のY座標判定
            if (0 < currentPosition.Y - Math.Truncate(currentPosition.Y)
                && _map[(int)currentPosition.X, (int)currentPosition.Y + 1] != Block.Ladder
                && _map[(int)currentPosition.X, (int)currentPosition.Y + 1] != Block.Robot)
            {
                // A fractional Y reaches here only with a whole X: between rows, only a ladder or
                // robot in the row below stops the fall.
                return true;
            }

            // 足場となるブロックを調べる
            //（ランナーが梯子の途中にいる場合を正しくするため）
            Block Ground = _map[(int)currentPosition.X, (int)currentPosition.Y + 1];
            if (Block.Bric == Ground
                || Block.Concrete == Ground
                || Block.Ladder == Ground
                || Block.Robot == Ground)
            {
                // On a whole row, any footing block in the row below holds the sprite.
                return false;
            }
            // しゃがんでいるか
            Block Down = _map[(int)currentPosition.X, (int)currentPosition.Y];
            if (Block.Ladder == Down || Block.Bar == Down)
            {
                // With nothing below, a ladder or bar in the sprite's own cell keeps it hanging.
                return false;
            }

            return true;

        }   // isFalling

        /// <summary>
        /// 指定した座標から指定した方向に移動できるか調べます。
        /// </summary>
        /// <param name="x">横座標。</param>
        /// <param name="y">縦座標。</param>
        /// <param name="xAdd">横方向の向き。</param>
        /// <param name="yAdd">縦方向の向き。</param>
        /// <returns>移動できる場合はtrue。</returns>
        protected virtual bool CanGo(double x, double y, double xAdd, double yAdd)
        {
            // Picks one target cell from the signs of xAdd and yAdd, checking horizontal first,
            // then refuses Bric, Concrete, Pitfall and Robot; downward moves return early under
            // their own rule.
            Block block;

            // マップ調査用にブロック情報を更新しておく
            // この位置でないと梯子の上からランナーが消える
            Block beforeBlock = Block.Blank;

            // Moving right, the target is column trunc(x + 1) whatever the size of xAdd; x = 3.5
            // gives column 4.
            if (0 < xAdd)
            {
                // 右に行くとき (block は情報を取って置く時以外不要)
                block = _map[(int)Math.Truncate(x + 1), (int)Math.Truncate(y)];
                if ((Block.Runner == block))
                {
                    // RestoreBlock is called on a runner-marker cell, the resulting value is saved
                    // in beforeBlock, and the marker is written back, so the final test can see a
                    // pitfall under the runner.
                    _map.RestoreBlock((int)Math.Truncate(x + 1), (int)Math.Truncate(y));
                    beforeBlock = _map[(int)Math.Truncate(x + 1), (int)Math.Truncate(y)];
                    _map[(int)Math.Truncate(x + 1), (int)Math.Truncate(y)] = Block.Runner;
                }
            }
            else if (xAdd < 0)
            {
                // 左に行くとき
                block = _map[(int)Math.Truncate(x + xAdd), (int)Math.Truncate(y)];
                // Moving left, the size of xAdd matters: x = 3.0 with xAdd = -0.0625 gives column
                // 2, but x = 3.5 gives column 3, which the sprite already overlaps.
                if ((Block.Runner == block))
                {
                    _map.RestoreBlock((int)Math.Truncate(x + xAdd), (int)Math.Truncate(y));
                    beforeBlock = _map[(int)Math.Truncate(x + xAdd), (int)Math.Truncate(y)];
                    _map[(int)Math.Truncate(x + xAdd), (int)Math.Truncate(y)] = Block.Runner;
                }
            }
            else
            {
                if (0 < yAdd)
                {
                    // Only Bric, Concrete and Robot in row trunc(y + 1) block descent; returning
                    // here skips the pitfall and runner tests below.
                    block = _map[(int)Math.Truncate(x), (int)Math.Truncate(y + 1)];
                    if ((Block.Bric == block) || (Block.Concrete == block) || (Block.Robot == block))
                    {
                        // 降下不可能
                        return false;
                    }
                    else
                    {
                        // 降下可能
                        return true;
                    }
                }
                else if (yAdd < 0)
                {
                    // 移動先に梯子が無いと上に行けない
                    Block aBlock = _map[(int)Math.Truncate(x), (int)Math.Truncate(y + yAdd + 1)];
                    // aBlock is the row being left: y = 5 with yAdd = -0.0625 gives trunc(5.9375)
                    // = 5, and y = 5.5 gives row 6; that row must hold a ladder or robot.
                    if (Block.Ladder != aBlock && Block.Robot != aBlock)
                    {
                        return false;
                    }

                    // これ以降は Y 方向調査中処理のため x 座標は Truncate
                    // 上に行くとき
                    block = _map[(int)Math.Truncate(x), (int)Math.Truncate(y + yAdd)];
                    // マップ調査用にブロック情報を更新しておく
                    // この位置でないと梯子の上からランナーが消える
                    if ((Block.Runner == block))
                    {
                        _map.RestoreBlock((int)Math.Truncate(x), (int)Math.Truncate(y + yAdd));
                        beforeBlock = _map[(int)Math.Truncate(x), (int)Math.Truncate(y + yAdd)];
                        _map[(int)Math.Truncate(x), (int)Math.Truncate(y + yAdd)] = Block.Runner;
                    }
                }
                else
                {
                    // Y座標が整数なら、ランナーは梯子の場所にいる。
                    block = _map[(int)Math.Truncate(x), (int)Math.Truncate(y)];
                }
            }
            // A runner cell blocks only when the value restored under it is Pitfall; beforeBlock
            // stays Blank when no restore happened.
            if ((Block.Bric == block) || (Block.Concrete == block)
                || (Block.Pitfall == block) || (Block.Robot == block)
                || (Block.Runner == block && Block.Pitfall == beforeBlock))
            {
                return false;
            }



            return true;

        }// CanGo

        // 向いている方向を変える
        /// <summary>
        /// ランナーを右に移動します。
        /// </summary>
        /// <param name="currentPosition">現在の位置。</param>
        /// <param name="oldChrNo">前回の画像番号。</param>
        /// <returns>次の画像番号。</returns>
        protected int GoRight(SpritePosition<double> currentPosition, int oldChrNo)
        {
            bool aIsCanGo;
            int newChrNo = oldChrNo;

            // 少ない分をずらして下に潜ったり、
            // 下を掘ったりしないように制限
            if (0 < currentPosition.Y - Math.Truncate(currentPosition.Y))
            {
                // 1ドットずらしの判定をされているとき
                if (Math.Floor(currentPosition.Y) < Math.Round(currentPosition.Y))
                {
                    // 1ドットずらしの下方向を調べている時
                    aIsCanGo = CanGo(currentPosition.X, currentPosition.Y + 1, 1, 0);

                    // Y is past mid-row here (Math.Round rounds halves to even, so 5.5 counts and
                    // 4.5 does not). If the cell right of and below is passable and column ceil(X)
                    // has a ladder below, the input becomes GoDown, which descends directly
                    // because Y is off-grid.
                    if (aIsCanGo)
                    {
                        // ずらしているY座標の下に梯子がある時
                        if (Block.Ladder == _map[(int)Math.Ceiling(currentPosition.X), (int)currentPosition.Y + 1])
                        {
                            // 梯子を降下
                            return GoDown(currentPosition, oldChrNo);
                        }
                    }
                }   // 1ドットずらしの判定をされているとき
                else
                {
                    // 現在の位置のマップ情報だけで判定
                    aIsCanGo = CanGo(currentPosition.X, currentPosition.Y, 1, 0);

                    // Y is nearer its upper row here. If the cell to the right is passable and
                    // column ceil(X) has a ladder in this row, or a ladder or robot below it, the
                    // input becomes GoUp, which takes its plain climbing branch.
                    if (aIsCanGo)
                    {
                        // 少しずらしている位置の梯子や迷惑ロボットに移動したら上昇
                        if (Block.Ladder == _map[(int)Math.Ceiling(currentPosition.X), (int)currentPosition.Y]
                                || Block.Ladder == _map[(int)Math.Ceiling(currentPosition.X), (int)currentPosition.Y + 1]
                                || Block.Robot == _map[(int)Math.Ceiling(currentPosition.X), (int)currentPosition.Y + 1])
                        {
                            // 梯子を上昇
                            return GoUp(currentPosition, oldChrNo);
                        }
                    }
                }   // 横方向
            }
            else
            {
                // On a whole row, CanGo checks column trunc(X + 1).
                aIsCanGo = CanGo(currentPosition.X, currentPosition.Y, _speed, 0);
                if (aIsCanGo)
                {
                    currentPosition.X += _speed;

                    // 棒にぶら下がっていたら棒にぶら下がっている顔にする
                    if (Block.Bar == _map[(int)Math.Ceiling(currentPosition.X), (int)currentPosition.Y])
                    {
                        // Bar frames are 20 to 23 and the others 32 to 35; (oldChrNo + 1) % 4
                        // picks the next of four, e.g. 35 gives 32 and 12 gives 33. The bar test
                        // reads column ceil(X) after the step, which is the column being entered.
                        newChrNo = (oldChrNo + 1) % 4 + 20;
                    }
                    else
                    {
                        newChrNo = (oldChrNo + 1) % 4 + 32;
                    }

                    // 途中が空間なら落下
                    if (isFalling(currentPosition))
                    {
                        // Falling moves Y by one step; the one-argument isFalling drops the shift
                        // hints, so no sideways correction happens here.
                        currentPosition.Y += _speed;
                    }
                }
            }
            return newChrNo;

        }   // GoRight

        // 向いている方向を変える
        /// <summary>
        /// ランナーを左に移動します。
        /// </summary>
        /// <param name="currentPosition">現在の位置。</param>
        /// <param name="oldChrNo">前回の画像番号。</param>
        /// <returns>次の画像番号。</returns>
        protected int GoLeft(SpritePosition<double> currentPosition, int oldChrNo)
        {
            bool aIsCanGo;
            int newChrNo = oldChrNo;

            // 少ない分をずらして下に潜ったり、
            // 下を掘ったりしないように制限
            if (0 < currentPosition.Y - Math.Truncate(currentPosition.Y))
            {
                // 1ドットずらしの判定をされているとき
                if (Math.Floor(currentPosition.Y) < Math.Round(currentPosition.Y))
                {
                    // 1ドットずらしの下方向を調べている時
                    aIsCanGo = CanGo(currentPosition.X, currentPosition.Y + 1, -1, 0);

                    // This mirrors GoRight but reads column Floor(X), which is the left column
                    // when X is off-grid.
                    if (aIsCanGo)
                    {
                        // ずらしているY座標の下に梯子がある時
                        if (Block.Ladder == _map[(int)Math.Floor(currentPosition.X), (int)currentPosition.Y + 1])
                        {
                            return GoDown(currentPosition, oldChrNo);
                        }
                    }
                }   // 1ドットずらしの判定をされているとき
                else
                {
                    // 現在の位置のマップ情報だけで判定
                    aIsCanGo = CanGo(currentPosition.X, currentPosition.Y, -1, 0);

                    if (aIsCanGo)
                    {
                        // 少しずらしている位置の梯子や迷惑ロボットに移動したら上昇
                        if (Block.Ladder == _map[(int)Math.Floor(currentPosition.X), (int)currentPosition.Y]
                                || Block.Ladder == _map[(int)Math.Floor(currentPosition.X), (int)currentPosition.Y + 1]
                                || Block.Robot == _map[(int)Math.Floor(currentPosition.X), (int)currentPosition.Y + 1])
                        {
                            return GoUp(currentPosition, oldChrNo);
                        }
                    }   // aIsCanGo
                }   // 横方向
            }
            else
            {
                // CanGo checks column trunc(X - _speed): column 2 for X = 3.0, column 3 for X =
                // 3.5.
                aIsCanGo = CanGo(currentPosition.X, currentPosition.Y, -_speed, 0);
                if (aIsCanGo)
                {
                    currentPosition.X -= _speed;

                    // 棒にぶら下がっていたら棒にぶら下がっている顔にする
                    if (Block.Bar == _map[(int)Math.Floor(currentPosition.X), (int)currentPosition.Y])
                    {
                        // Bar frames are 16 to 19 and the others 4 to 7; the bar test reads column
                        // Floor(X) after the step.
                        newChrNo = (oldChrNo + 1) % 4 + 16;
                    }
                    else
                    {
                        newChrNo = (oldChrNo + 1) % 4 + 4;
                    }

                    // 途中が空間なら落下
                    if (isFalling(currentPosition))
                    {
                        currentPosition.Y += _speed;
                    }
                }
            }
            return newChrNo;

        }   // GoLeft

        // 上方向には向き転換はない
        /// <summary>
        /// ランナーを上に移動します。
        /// </summary>
        /// <param name="currentPosition">現在の位置。</param>
        /// <param name="oldChrNo">前回の画像番号。</param>
        /// <returns>次の画像番号。</returns>
        protected int GoUp(SpritePosition<double> currentPosition, int oldChrNo)
        {
            bool aIsCanGo;
            int newChrNo = oldChrNo;

            // 右にずれている場合を考慮（縦もずれている時は縦に揃える）
            if (0 < currentPosition.X - Math.Truncate(currentPosition.X)
                && currentPosition.Y == Math.Truncate(currentPosition.Y))
            {
                // With X between columns and Y on a row, the sprite first slides toward the nearer
                // column if that column has a ladder or robot here and a passable cell above. X =
                // 3.75 checks column 4 and calls GoRight; X = 3.25 checks column 3 and calls
                // GoLeft; halves round to even. GoRight and GoLeft call GoUp only while Y is
                // off-grid, so the recursion stops there.
                if (Math.Floor(currentPosition.X) < Math.Round(currentPosition.X))
                {
                    // RestoreBlock もすでに GoRight ～ CanGo ～ RestoreBlock と処理されている
                    aIsCanGo = CanGo(currentPosition.X + 1, currentPosition.Y, 0, -1);

                    if (aIsCanGo)
                    {
                        return GoRight(currentPosition, oldChrNo);
                    }
                }
                else
                {
                    aIsCanGo = CanGo(currentPosition.X, currentPosition.Y, 0, -1);
                    if (aIsCanGo)
                    {
                        return GoLeft(currentPosition, oldChrNo);
                    }
                }
            }
            else
            {
                // CanGo needs a ladder or robot in row trunc(Y + 1 - _speed) and no blocking cell
                // in row trunc(Y - _speed) of column trunc(X); at Y = 5 these are rows 5 and 4.
                aIsCanGo = CanGo(currentPosition.X, currentPosition.Y, 0, -_speed);
                if (aIsCanGo)
                {
                    currentPosition.Y -= _speed;

                    // 画像番号を切り替える
                    if (20 <= oldChrNo)
                    {
                        // Frames 20 and above lead into 24 to 27, counting down (20 gives 27, and
                        // 24 gives 27 again); other frames lead into 12 to 15. GoRight's frames
                        // are all 20 or more and GoLeft's are below 20, so the climbing set
                        // follows the last horizontal move.
                        newChrNo = 39 - ((39 - oldChrNo + 1) % 4 + 12);
                    }
                    else
                    {
                        newChrNo = (oldChrNo + 1) % 4 + 12;
                    }
                }
            }

            return newChrNo;

        }   // GoUp

        // 下方向には向き転換はない
        /// <summary>
        /// ランナーを下に移動します。
        /// </summary>
        /// <param name="currentPosition">現在の位置。</param>
        /// <param name="oldChrNo">前回の画像番号。</param>
        /// <returns>次の画像番号。</returns>
        protected int GoDown(SpritePosition<double> currentPosition, int oldChrNo)
        {
            bool aIsCanGo;
            int newChrNo = oldChrNo;

            // 右にずれている場合を考慮（縦もずれている時は縦に揃える）
            if (0 < currentPosition.X - Math.Truncate(currentPosition.X)
                && currentPosition.Y == Math.Truncate(currentPosition.Y))
            {
                // This is the same realignment as in GoUp, but CanGo with yAdd = 1 only rejects
                // Bric, Concrete or Robot below the chosen column.
                if (Math.Floor(currentPosition.X) < Math.Round(currentPosition.X))
                {
                    // RestoreBlock もすでに GoRight ～ CanGo ～ RestoreBlock と処理されている
                    aIsCanGo = CanGo(currentPosition.X + 1, currentPosition.Y, 0, 1);

                    if (aIsCanGo)
                    {
                        return GoRight(currentPosition, oldChrNo);
                    }
                }
                else
                {
                    aIsCanGo = CanGo(currentPosition.X, currentPosition.Y, 0, 1);
                    if (aIsCanGo)
                    {
                        return GoLeft(currentPosition, oldChrNo);
                    }
                }
            }
            else
            {
                // No ladder is needed: at Y = 5, CanGo tests only row trunc(6.0625) = 6.
                aIsCanGo = CanGo(currentPosition.X, currentPosition.Y, 0, _speed);
                if (aIsCanGo)
                {
                    currentPosition.Y += _speed;

                    // 画像番号を切り替える
                    if (20 <= oldChrNo)
                    {
                        // Same frame choice as GoUp.
                        newChrNo = 39 - ((39 - oldChrNo + 1) % 4 + 12);
                    }
                    else
                    {
                        newChrNo = (oldChrNo + 1) % 4 + 12;
                    }
                }
            }

            return newChrNo;
        }   // GoDown
    }
}
