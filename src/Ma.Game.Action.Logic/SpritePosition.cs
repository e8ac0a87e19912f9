using System;

namespace Ma.Game.Action.Logic
{
	/// <summary>
	/// スプライトの座標を示すクラス
	/// </summary>
    public class SpritePosition<T> where T : struct, IComparable, IConvertible
	{
		/// <summary>
		/// 座標 X
		/// </summary>
		public T X;

		/// <summary>
		/// 座標 Y
		/// </summary>
		public T Y;

		/// <summary>
		/// デフォルトコンストラクタ
		/// </summary>
		public SpritePosition()
		{
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="x">座標 X</param>
		/// <param name="y">座標 Y</param>
		public SpritePosition(T x, T y)
		{
			X = x;
			Y = y;
		}
	}
}
