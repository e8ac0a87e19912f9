/*
 * Draws the player from a row of 32×32 frames chosen by pattern number and exposes the
 * RunnerAlgorithm's melting blocks. It also keeps an IsEscapingStarted flag that this class only
 * stores.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Ma.Game.Action.Logic.LodeRunner
{
    /// <summary>
    /// それとなくプレイヤーの表示
    /// パターン変更のロジックに問題あり
    /// </summary>
    public class RunnerCharacter : SpriteCharacter
    {
        private static int CHARACTER_WIDTH = 32;
        private static int CHARACTER_HEIGHT = 32;

        private bool _isEscapingStarted = false;

        public RunnerCharacter(int x, int y, IActionAlgorithm algo, Texture2D srcTexture)
            : base(x, y, algo, srcTexture)
        {
            this._rect.Y = 0;
            this._rect.Width = CHARACTER_WIDTH;
            this._rect.Height = CHARACTER_HEIGHT;
            this.ChrNo = 0;
        }

        /// <summary>
        /// キャラクターパターンを設定する。
        /// </summary>
        public override int ChrNo
        {
            set {
                // ブロック塗りつぶしの番号変更
                base.ChrNo = value;
                // Pattern n selects the frame at X = n × 32, for example X 64 for pattern 2.
                this._rect.X = this._graphicPatternNo * CHARACTER_WIDTH;
            }
            get { return base.ChrNo; }
        }

        /// <summary>
        /// Requires the algorithm to be a RunnerAlgorithm; otherwise the cast throws
        /// InvalidCastException.
        /// </summary>
        public List<MeltingBlockInfo> GetMeltingBlocks()
        {
            return ((RunnerAlgorithm)this._algorithm).MeltingBlocks;
        }

        public bool IsEscapingStarted
        {
            get { return this._isEscapingStarted; }
            set { this._isEscapingStarted = value; }
        }

    }
}
