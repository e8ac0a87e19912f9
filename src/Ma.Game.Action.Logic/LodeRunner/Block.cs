using System;

namespace Ma.Game.Action.Logic.LodeRunner
{
	/// <summary>
	/// Represents the block.
	/// </summary>
	public enum Block
	{
		/// <summary>
		/// [ ]
		/// </summary>
		Blank = 0,
		/// <summary>
		/// [□].
		/// </summary>
		Bric,
		/// <summary>
		/// [■].
		/// </summary>
		Concrete,
		/// <summary>
		/// [H]. 
		/// </summary>
		Ladder,
		/// <summary>
		/// [-].
		/// </summary>
		Bar,
		/// <summary>
		/// [X].
		/// </summary>
		Pitfall,
		/// <summary>
		/// [？].
		/// </summary>
		ExtraLadder,
		/// <summary>
		/// [G].
		/// </summary>
		Gold,
		/// <summary>
		/// [O].
		/// </summary>
		Robot,
		/// <summary>
		/// [R].
		/// </summary>
		Runner,
		/// <summary>
		/// Dug bricc.
		/// </summary>
		DugBric,
		/// <summary>
		/// All bric digger.
		/// </summary>
		AllBricDigger = 1000,
		/// <summary>
		/// Runner running speed up item.
		/// </summary>
		RunnerRunningSpeedUp,
		/// <summary>
		/// Runner digging speed up item.
		/// </summary>
		RunnerDigSpeedUp,
		/// <summary>
		/// Robot speed down item.
		/// </summary>
		RobotSpeedDown,
	}
}
