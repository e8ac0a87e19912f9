using System;
using System.Linq;

namespace Ma.Game.Action.Logic
{
	/// <summary>
	/// Represents the interface of an action algorithm.
	/// </summary>
	public interface IActionAlgorithm
	{
		/// <summary>
		/// Set destination.
		/// </summary>
		/// <param name="dest">Destination.</param>
		void SetDestination(SpritePosition<double> dest);

		/// <summary>
		/// Set speed.
		/// </summary>
		/// <param name="speed">New speed.</param>
		void SetSpeed(double speed);

		/// <summary>
		/// Move one step with algorithm.
		/// </summary>
		/// <param name="pos">Present position.</param>
		/// <param name="oldChrNo">Old chr no.</param>
		/// <returns>chr no.</returns>
		int MoveOneStep(SpritePosition<double> pos, int oldChrNo);

		/// <summary>
		/// Do action events.
		/// </summary>
		/// <param name="currentPosition">The current Position.</param>
		/// <param name="fromJustPosition">True if from just position, otherwise false.</param>
		/// <param name="toJustPosition">True if to just position, otherwise false.</param>
		/// <param name="justPosition">The just position.</param>
		/// <returns>gold counter.</returns>
		int DoActionEvents(SpritePosition<double> currentPosition, bool fromJustPosition, bool toJustPosition, SpritePosition<double> justPosition);
	}
}
