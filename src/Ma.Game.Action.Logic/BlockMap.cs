using System;

namespace Ma.Game.Action.Logic
{
	/// <summary>
	/// ブロックマップを表すクラス
	/// </summary>
	/// <typeparam name="T">ブロックマップブロックのブロックカテゴリ型</typeparam>
	public class BlockMap<T>
	{
        /// <summary>
		/// ブロックマップのデフォルト幅
		/// </summary>
		private const int DEFAULT_MAP_SIZE_X = 20;

		/// <summary>
		/// ブロックマップのデフォルト高さ
		/// </summary>
		private const int DEFAULT_MAP_SIZE_Y = 20;
        
        /// <summary>
		/// 内部に保有するブロックマップ
		/// </summary>
		private T[,] _map;

        /// <summary>
        /// ブロック状態のバックアップ用ブロックマップ
        /// </summary>
        private T[,] _backupMap;

        /// <summary>
        /// アイテム状態のバックアップ用ブロックマップ
        /// </summary>
        private T[,] _itemMap;

        /// <summary>
		/// デフォルトコンストラクタ。20 x 20 サイズのブロックマップを構築
		/// </summary>
        public BlockMap() : this(DEFAULT_MAP_SIZE_X, DEFAULT_MAP_SIZE_Y)
        {
        }

		/// <summary>
		/// ブロックマップを構築
		/// </summary>
		/// <param name="sizeX">幅</param>
		/// <param name="sizeY">高さ</param>
        public BlockMap(int sizeX, int sizeY)
		{
			_map = new T[sizeX, sizeY];
            _backupMap = new T[sizeX, sizeY];
            _itemMap = new T[sizeX, sizeY];
		}

		/// <summary>
		/// ブロックマップのブロックを設定
		/// </summary>
		/// <param name="x">設定座標 X</param>
		/// <param name="y">設定座標 Y</param>
		/// <param name="block">設定ブロック</param>
		public void SetBlock(int x, int y, T block)
		{
			if (0 <= x && x < XLength && 0 <= y && y < YLength)
			{
				_map[x, y] = block;
			}
		}

        /// <summary>
        /// ブロックマップのアイテムを設定
        /// </summary>
        /// <param name="x">設定座標 X</param>
        /// <param name="y">設定座標 Y</param>
        /// <param name="item">設定アイテム</param>
        public void SetItem(int x, int y, T item)
        {
            if (0 <= x && x < XLength && 0 <= y && y < YLength)
            {
                _itemMap[x, y] = item;
            }
        }

        /// <summary>
        /// ブロックマップのブロックを常設設定
        /// </summary>
        /// <param name="x">設定座標 X</param>
        /// <param name="y">設定座標 Y</param>
        /// <param name="block">設定ブロック</param>
        public void SetBlockPermanently(int x, int y, T block)
        {
            if (0 <= x && x < XLength && 0 <= y && y < YLength)
            {
                _map[x, y] = block;
                _backupMap[x, y] = block;
            }
        }

        /// <summary>
        /// バックアップ用ブロックマップにブロック形状を転写
        /// </summary>
        public void Backup()
        {
            _backupMap = (T[,])_map.Clone();
        }


        /// <summary>
        /// ブロックマップのブロックを復元
        /// </summary>
        /// <param name="x">復元座標 X</param>
        /// <param name="y">復元座標 Y</param>
        public void RestoreBlock(int x, int y)
        {
            if (0 <= x && x < XLength && 0 <= y && y < YLength)
            {
                _map[x, y] = _backupMap[x, y];
            }
        }

		/// <summary>
		/// ブロックマップのブロックを取得
		/// </summary>
		/// <param name="x">取得座標 X</param>
		/// <param name="y">取得座標 Y</param>
		/// <returns>取得したブロック（存在しない場合は default(T)）</returns>
		public T GetBlock(int x, int y)
		{
			if (null != _map)
			{
				if (0 <= x && x < XLength && 0 <= y && y < YLength)
				{
					return _map[x, y];
				}
				else
				{
					return default(T);
				}
			}
			else
			{
				return default(T);
			}
		}

        /// <summary>
        /// ブロックマップのアイテムを取得
        /// </summary>
        /// <param name="x">取得座標 X</param>
        /// <param name="y">取得座標 Y</param>
        /// <returns>取得したアイテム</returns>
        public T GetItem(int x, int y)
        {
            if (null != _itemMap)
            {
                if (0 <= x && x < XLength && 0 <= y && y < YLength)
                {
                    return _itemMap[x, y];
                }
                else
                {
                    return default(T);
                }
            }
            else
            {
                return default(T);
            }
        }

		/// <summary>
		/// ブロックマップのブロック配列インデクサ
		/// </summary>
		/// <param name="x">x 座標のインデックス</param>
		/// <param name="y">y 座標のインデックス</param>
		/// <returns>取得したブロック（存在しない場合は default(T)）</returns>
		public T this[int x, int y]   // インデクサの宣言
		{
			get
			{
				return GetBlock(x, y);
			}
			set
			{
				// valueはキーワードであり、代入された値が格納されます。
				SetBlock(x, y, value);
			}
		}

		/// <summary>
		/// ブロックマップの横幅を取得
		/// </summary>
		public int XLength
		{
			get
			{
				return _map.GetLength(0);
			}
		}

		/// <summary>
		/// ブロックマップの高さを取得
		/// </summary>
		public int YLength
		{
			get
			{
				return _map.GetLength(1);
			}
		}
	}
}
