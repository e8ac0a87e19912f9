/*
 * Holds a character's position, texture and graphic pattern number, and leaves every movement
 * decision to an IActionAlgorithm. Callers set a target with MoveTo, then call Move once per
 * frame. Move lets the algorithm advance the shared position object in place, then reports whether
 * the step started or ended exactly on a grid cell so the algorithm can run its cell events.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Ma.Game.Action.Logic
{
    /// <summary>
    /// スプライトのキャラクタ基底クラス
    /// </summary>
    public class SpriteCharacter
    {
        protected Texture2D _texture;

        protected Rectangle _rect;

        /// <summary>
        /// This object is handed to the algorithm by reference, so the algorithm moves the
        /// character by changing its X and Y.
        /// </summary>
        private SpritePosition<Double> _position;

        /// <summary>
        /// 内部に持つ行動アルゴリズム
        /// </summary>
        protected IActionAlgorithm _algorithm;

        /// <summary>
        /// 共通化のためキャラクタのグラフィック番号を定義
        /// </summary>
        protected int _graphicPatternNo;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="x">座標 X</param>
        /// <param name="y">座標 Y</param>
        /// <param name="algo">キャラクタが動くアルゴリズム</param>
        public SpriteCharacter(int x, int y, IActionAlgorithm algo, Texture2D srcTexture)
        {
            _position = new SpritePosition<double>(x, y);
            _algorithm = algo;

            _texture = srcTexture;
        }

        /// <summary>
        /// 座標指定に移動
        /// </summary>
        /// <param name="dest">移動先情報</param>
        public void MoveTo(SpritePosition<Double> dest)
        {
            // The destination object is passed on as is, so a caller passing a live position, such
            // as the runner's, gives the algorithm a target that follows it.
            _algorithm.SetDestination(dest);
        }

        /// <summary>
        /// 移動
        /// </summary>
        public void Move()
        {
            bool fromJustPosition = false;

            bool toJustPosition = false;

            SpritePosition<Double> arrivedPosition = null;

            Double checkX = Math.Truncate(_position.X);
            Double checkY = Math.Truncate(_position.Y);
            // A position counts as on-grid only when neither coordinate has a fractional part,
            // e.g. (3.0, 5.0) qualifies but (3.0625, 5.0) does not.
            if (_position.Y == checkY && _position.X == checkX)
            {
                fromJustPosition = true;
                // A copy is taken because the algorithm is about to change the live position
                // object.
                arrivedPosition = new SpritePosition<double>(_position.X, _position.Y );
            }

            // The algorithm receives the current graphic pattern number and returns the next one.
            ChrNo = _algorithm.MoveOneStep(_position, ChrNo);

            checkX = Math.Truncate(_position.X);
            checkY = Math.Truncate(_position.Y);
            if (_position.Y == checkY && _position.X == checkX)
            {
                toJustPosition = true;
                // An on-grid end replaces the start, so arrivedPosition is the end cell when on
                // grid after the step, otherwise the start cell when on grid before it, otherwise
                // null.
                arrivedPosition = new SpritePosition<double>(_position.X, _position.Y);
            }

            _algorithm.DoActionEvents(_position, fromJustPosition, toJustPosition, arrivedPosition);
        }

        /// <summary>
        /// 座標
        /// </summary>
        public SpritePosition<Double> Position
        {
            get
            {
                return _position;
            }
            set
            {
                // Assigning a new object cuts the link with any position reference taken from this
                // property earlier.
                _position = value;
            }
        }

        /// <summary>
        /// 共通化のためキャラクタのグラフィック番号を定義
        /// </summary>
        public virtual int ChrNo
        {
            get
            {
                return _graphicPatternNo;
            }
            set
            {
                _graphicPatternNo = value;
            }
        }

        /// <summary>
        /// テクスチャ
        /// </summary>
        public Texture2D Texture
        {
            get
            {
                return _texture;
            }
        }

        /// <summary>
        /// 矩形
        /// </summary>
        public Rectangle Rect
        {
            get
            {
                return _rect;
            }
        }
    }
}
