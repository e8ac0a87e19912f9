using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using Ma.Game.LR;

namespace Ma.Game.Action.Logic.LodeRunner
{
	/// <summary>
	/// Represents the action algorithm of the runner.
	/// </summary>
	public class RunnerAlgorithm : LodeRunnerRule, IActionAlgorithm
	{
		#region protected member values

		/// <summary>
		/// Represents whether it is melting the block.
		/// </summary>
		private bool _isMeltingBlock = false;

		/// <summary>
		/// Represents whether it is melting all virsible bric-block.
		/// </summary>
		protected bool _isMeltingAllBlocks = false;

		/// <summary>
		/// Represents the melting blocks.
		/// </summary>
		public List<MeltingBlockInfo> MeltingBlocks
		{
			get { return _meltingBlocks; }
		}
		protected List<MeltingBlockInfo> _meltingBlocks = new List<MeltingBlockInfo>();

		#endregion


		#region constractors

		/// <summary>
		/// Initialize the RunnerAlgorithm instance.
		/// </summary>
		/// <param name="stagemap">The stage block-map.</param>
		public RunnerAlgorithm(BlockMap<Block> stagemap)
		{
			_map = stagemap;
			
			//The runner is slow.
			_speed = 0.125;
		}

		/// <summary>
		/// Initialize the RunnerAlgorithm instance.
		/// </summary>
		private RunnerAlgorithm()
		{
		}
		#endregion


		#region methods

		/// <summary>
		/// Set destination.
		/// </summary>
		public void SetDestination(SpritePosition<double> dest)
		{
		}

		/// <summary>
		/// Set speed.
		/// </summary>
		public void SetSpeed(double speed)
		{
			_speed = speed;
		}

		#endregion

		#region MoveOneStep method

		/// <summary>
		/// Represents the melting speed.
		/// </summary>
		protected double _blockMeltingStep = 8 / 192.0;

		/// <summary>
		/// Represents the restoring speed.
		/// </summary>
		protected double _blockRestoringStep = 3 / 768.0;

		/// <summary>
		/// Do action algorithm one step.
		/// </summary>
		/// <param name="currentPosition">The current position.</param>
		/// <param name="oldChrNo">The old Chr number.</param>
		/// <returns>The anime chr no.</returns>
		public int MoveOneStep(SpritePosition<double> currentPosition, int oldChrNo)
		{
			int chrNo = oldChrNo;
			try
			{
				//block erro calculation restore.
				_map.RestoreBlock((int)Math.Round(currentPosition.X), (int)Math.Round(currentPosition.Y));


				//restore melting blocks.

				List<MeltingBlockInfo> removeList = new List<MeltingBlockInfo>();
				// Restoring starts only after melting has finished. At 3/768 per step, a dug brick
				// returns after 256 steps.
				foreach (MeltingBlockInfo melting in _meltingBlocks)
				{
					//melting is end?
					if (1 <= melting.MeltingCounter)
					{
						melting.RestoringCounter += melting.RestoringStep;
					}
					if (1 <= melting.RestoringCounter)
					{
						removeList.Add(melting);
						// Both layers are set so the brick is back permanently and in the current
						// view.
						_map.SetBlockPermanently(melting.X, melting.Y, Block.Bric);
						_map.SetBlock(melting.X, melting.Y, Block.Bric);
					}
				}
				// Removal is done after the loop because changing a List during foreach throws.
				foreach (MeltingBlockInfo melting in removeList)
				{
					_meltingBlocks.Remove(melting);
				}

				//before melting end.

				if (_isMeltingBlock)
				{
					// The active dig is the entry MeltLeft or MeltRight appended when it set
					// _isMeltingBlock.
					MeltingBlockInfo melting = _meltingBlocks[_meltingBlocks.Count - 1];
					//before getting subsistence time, runner off block from hole-block.
					if (melting.MeltingCounter < 0.5)
					{
						// A Robot standing on the target cell before the counter reaches 0.5
						// cancels the dig. The cell was never DugBric, so nothing needs restoring.
						if (Block.Robot == _map[melting.X, melting.Y - 1])
						{
							_meltingBlocks.Remove(melting);
							_isMeltingBlock = false;
						}
					}
					//melting is end?
					if (_isMeltingBlock)
					{
						if (1 <= melting.MeltingCounter)
						{
							_isMeltingBlock = false;
							_map.SetBlockPermanently(melting.X, melting.Y, Block.DugBric);
							_map.SetBlock(melting.X, melting.Y, Block.DugBric);
						}
						// While a dig is in progress the runner does nothing else and keeps its
						// frame.
						return chrNo;
					}
				}


				bool isGoingLeft, isGoingRight;
				// Falling takes priority over the left or right moves reported here, and those
				// take priority over input.
				bool isFalled = isFalling(currentPosition, out isGoingLeft, out isGoingRight);

				//fall.
				if (isFalled)
				{
					currentPosition.Y += _speed;
					//map process.
					Block afterBlock = _map[(int)currentPosition.X, (int)currentPosition.Y];
					if (Block.Bar == afterBlock)
					{
						// Frames 20 and above are the set MeltRight uses, and the chosen frame
						// stays in that set.
						if (20 <= oldChrNo)
						{
							chrNo = 20;
						}
						else
						{
							chrNo = 16;
						}
					}
					else if (!isFalling(currentPosition))
					{
						if (20 <= oldChrNo)
						{
							chrNo = 39;
						}
						else
						{
							chrNo = 0;
						}
					}
					else if (20 <= oldChrNo)
					{
						// Mirror of the left-facing fall loop for frames 20 and above: 28 gives
						// 31, then 30, 29, 28, so the frames cycle downward from 31.
						chrNo = (39 - ((39 - oldChrNo + 1) % 4 + 8));
					}
					else
					{
						// Cycles the fall frames 8 to 11: 11 gives (12 % 4) + 8 = 8. Any other old
						// frame, such as 0, enters the loop at (1 % 4) + 8 = 9.
						chrNo = ((oldChrNo + 1) % 4 + 8);
					}
					return chrNo;
				}
				if (isGoingLeft)
				{
					chrNo = GoLeft(currentPosition, oldChrNo);
					return chrNo;
				}
				if (isGoingRight)
				{
					chrNo = GoRight(currentPosition, oldChrNo);
					return chrNo;
				}

				GamePadState pad = GamePad.GetState(PlayerIndex.One);
				KeyboardState ks = Keyboard.GetState();
				// Copy taken so left or right is tried only when up or down produced no movement.
				SpritePosition<double> oldPosition = new SpritePosition<double>(currentPosition.X, currentPosition.Y);

				//melt left of the runner.
				if (ks.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Z) || pad.IsButtonDown(Buttons.A))
				{
					// Once the left dig starts, _isMeltingBlock blocks the right dig in the same
					// step.
					if (!_isMeltingBlock)
					{
						chrNo = MeltLeft(currentPosition, oldChrNo);
					}
				}
				//melt right of the runner.
				if (ks.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.X) || pad.IsButtonDown(Buttons.B))
				{
					if (!_isMeltingBlock)
					{
						chrNo = MeltRight(currentPosition, oldChrNo);
					}
				}
				//before melting end.
				if (_isMeltingBlock)
				{
					return chrNo;
				}

				//up.
				if (ks.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Up) || pad.IsButtonDown(Buttons.DPadUp))
				{
					chrNo = GoUp(currentPosition, oldChrNo);
				}
				//down.
				else if (ks.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Down) || pad.IsButtonDown(Buttons.DPadDown))
				{
					chrNo = GoDown(currentPosition, oldChrNo);
				}

				//if not up or down, left or right process.
				//null movement.
				if (oldPosition.X == currentPosition.X && oldPosition.Y == currentPosition.Y)
				{
					//left.
					if (ks.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Left) || pad.IsButtonDown(Buttons.DPadLeft))
					{
						chrNo = GoLeft(currentPosition, oldChrNo);
					}
					//right.
					else if (ks.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Right) || pad.IsButtonDown(Buttons.DPadRight))
					{
						chrNo = GoRight(currentPosition, oldChrNo);
					}
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				//all process end, set runner.
				_map[(int)Math.Round(currentPosition.X), (int)Math.Round(currentPosition.Y)] = Block.Runner;
			}

			return chrNo;
		}
		#endregion

		#region MeltLeft, MeltRight

		/// <summary>
		/// Determining whether the melt is possible.
		/// </summary>
		/// <param name="blockOnBlockToMelt">Block what is higher by a one-squere of the block that melt.</param>
		/// <param name="blockToMelt">The block that melt.</param>
		/// <returns>true if can melt, otherwise false.</returns>
		protected bool CanMelt(Block blockOnBlockToMelt, Block blockToMelt)
		{
			// Only Bric melts, and only when the cell above it is open: Blank, DugBric or
			// ExtraLadder.
			if ((Block.Blank == blockOnBlockToMelt
				|| Block.DugBric == blockOnBlockToMelt
				|| Block.ExtraLadder == blockOnBlockToMelt)
				&& Block.Bric == blockToMelt)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Melt the left square of the runner.
		/// </summary>
		/// <param name="currentPosition">Current position.</param>
		/// <param name="oldChrNo">Old chr no.</param>
		/// <returns>Chr number.</returns>
		protected int MeltLeft(SpritePosition<double> currentPosition, int oldChrNo)
		{
			int chrNo = oldChrNo;
			Block blockToMelt;
			Block meltedBlockOn;
			Block nowBlock;
			// Fractional part of the coordinate: X = 3.25 gives 0.25.
			double xSurplus = currentPosition.X - (Math.Truncate(currentPosition.X));
			double ySurplus = currentPosition.Y - (Math.Truncate(currentPosition.Y));

			//Under melting, to stop a melt. 
			if (0 < ySurplus)
			{
				if (0 < xSurplus)
				{
					return oldChrNo;
				}

				//When it goes up or the lower part at a miss of one square.
				//go down.
				if (0.5 <= ySurplus)
				{
					blockToMelt = _map[(int)currentPosition.X - 1, (int)currentPosition.Y + 2];
					meltedBlockOn = _map[(int)currentPosition.X - 1, (int)currentPosition.Y + 1];
					if (CanMelt(meltedBlockOn, blockToMelt))
					{
						chrNo = GoDown(currentPosition, oldChrNo);
					}
					return chrNo;
				}
				//go up.
				blockToMelt = _map[(int)currentPosition.X - 1, (int)currentPosition.Y + 1];
				meltedBlockOn = _map[(int)currentPosition.X - 1, (int)currentPosition.Y];
				if (CanMelt(meltedBlockOn, blockToMelt))
				{
					chrNo = GoUp(currentPosition, oldChrNo);
				}
				return chrNo;
			}
			if (0 < xSurplus)
			{
				//left or right.
				if (0.5 <= xSurplus)
				{
					// At X 0.5 or more, the runner will align on cell X + 1, so its lower-left
					// neighbour is (int)X, Y + 1.
					blockToMelt = _map[(int)currentPosition.X, (int)currentPosition.Y + 1];
					meltedBlockOn = _map[(int)currentPosition.X, (int)currentPosition.Y];
					if (CanMelt(meltedBlockOn, blockToMelt))
					{
						chrNo = GoRight(currentPosition, oldChrNo);
					}
					return chrNo;
				}
				blockToMelt = _map[(int)currentPosition.X - 1, (int)currentPosition.Y + 1];
				meltedBlockOn = _map[(int)currentPosition.X - 1, (int)currentPosition.Y];
				if (CanMelt(meltedBlockOn, blockToMelt))
				{
					chrNo = GoLeft(currentPosition, oldChrNo);
				}
				return chrNo;
			}

			//melt.
			blockToMelt = _map[(int)currentPosition.X - 1, (int)currentPosition.Y + 1];
			meltedBlockOn = _map[(int)currentPosition.X - 1, (int)currentPosition.Y];
			nowBlock = _map[(int)currentPosition.X, (int)currentPosition.Y];
			if (CanMelt(meltedBlockOn, blockToMelt))
			{
				//register melting block collection.
				_isMeltingBlock = true;
				MeltingBlockInfo melting = new MeltingBlockInfo();
				melting.MeltingCounter = 0;
				melting.MeltingStep = _blockMeltingStep;
				melting.RestoringCounter = 0;
				melting.RestoringStep = _blockRestoringStep;
				melting.X = (int)currentPosition.X - 1;
				melting.Y = (int)currentPosition.Y + 1;
				_meltingBlocks.Add(melting);
				GameSound.PlaySoundEffect("Dig");

				//decide the form of the melt.
				if (Block.Bar == nowBlock)
				{
					chrNo = 3;
				}
				else
				{
					chrNo = 2;
				}
			}
			return chrNo;
		}

		/// <summary>
		/// Melt the right square of the runner.
		/// </summary>
		/// <param name="currentPosition">Current position.</param>
		/// <param name="oldChrNo">Old chr no.</param>
		/// <returns>Chr number.</returns>
		protected int MeltRight(SpritePosition<double> currentPosition, int oldChrNo)
		{
			int chrNo = oldChrNo;
			Block blockToMelt;
			Block meltedBlockOn;
			Block nowBlock;
			double xSurplus = currentPosition.X - (Math.Truncate(currentPosition.X));
			double ySurplus = currentPosition.Y - (Math.Truncate(currentPosition.Y));

			//Under melting, to stop a melt. 
			if (0 < ySurplus)
			{
				if (0 < xSurplus)
				{
					return oldChrNo;
				}

				//When it goes up or the lower part at a miss of one square.
				//goi down.
				if (0.5 <= ySurplus)
				{
					blockToMelt = _map[(int)currentPosition.X + 1, (int)currentPosition.Y + 2];
					meltedBlockOn = _map[(int)currentPosition.X + 1, (int)currentPosition.Y + 1];
					if (CanMelt(meltedBlockOn, blockToMelt))
					{
						chrNo = GoDown(currentPosition, oldChrNo);
					}
					return chrNo;
				}
				//go up.
				blockToMelt = _map[(int)currentPosition.X + 1, (int)currentPosition.Y + 1];
				meltedBlockOn = _map[(int)currentPosition.X + 1, (int)currentPosition.Y];
				if (CanMelt(meltedBlockOn, blockToMelt))
				{
					chrNo = GoUp(currentPosition, oldChrNo);
				}
				return chrNo;
			}
			if (0 < xSurplus)
			{
				//left or right.
				if (0.5 <= xSurplus)
				{
					blockToMelt = _map[(int)currentPosition.X + 2, (int)currentPosition.Y + 1];
					meltedBlockOn = _map[(int)currentPosition.X + 2, (int)currentPosition.Y];
					if (CanMelt(meltedBlockOn, blockToMelt))
					{
						chrNo = GoRight(currentPosition, oldChrNo);
					}
					return chrNo;
				}
				blockToMelt = _map[(int)currentPosition.X + 1, (int)currentPosition.Y + 1];
				meltedBlockOn = _map[(int)currentPosition.X + 1, (int)currentPosition.Y];
				if (CanMelt(meltedBlockOn, blockToMelt))
				{
					chrNo = GoLeft(currentPosition, oldChrNo);
				}
				return chrNo;
			}

			//melt.
			blockToMelt = _map[(int)currentPosition.X + 1, (int)currentPosition.Y + 1];
			meltedBlockOn = _map[(int)currentPosition.X + 1, (int)currentPosition.Y];
			nowBlock = _map[(int)currentPosition.X, (int)currentPosition.Y];
			if (CanMelt(meltedBlockOn, blockToMelt))
			{
				//register melting block collection.
				_isMeltingBlock = true;
				MeltingBlockInfo melting = new MeltingBlockInfo();
				melting.MeltingCounter = 0;
				melting.MeltingStep = _blockMeltingStep;
				melting.RestoringCounter = 0;
				melting.RestoringStep = _blockRestoringStep;
				melting.X = (int)currentPosition.X + 1;
				melting.Y = (int)currentPosition.Y + 1;
				_meltingBlocks.Add(melting);
				GameSound.PlaySoundEffect("Dig");

				//decide the form of the melt.
				if (Block.Bar == nowBlock)
				{
					chrNo = 36;
				}
				else
				{
					chrNo = 37;
				}
			}
			return chrNo;
		}
		#endregion

		#region decides the movement

		/// <summary>
		/// Decide that the runner can go.
		/// </summary>
		/// <param name="x">Present X.</param>
		/// <param name="y">Present Y.</param>
		/// <param name="xAdd">The X-axis direction movement.</param>
		/// <param name="yAdd">The Y-axis direction movement.</param>
		/// <returns>true if can go, or false.</returns>
		protected override bool CanGo(double x, double y, double xAdd, double yAdd)
		{
			Block destination;
			//go left or right.
			if (0 < xAdd)
			{
				// Moving right tests the next whole cell whatever the step size. Moving left tests
				// the cell that x + xAdd falls into: 3.0 - 0.125 gives cell 2.
				destination = _map[(int)Math.Truncate(x + 1), (int)Math.Truncate(y)];
			}
			else if (xAdd < 0)
			{
				destination = _map[(int)Math.Truncate(x + xAdd), (int)Math.Truncate(y)];
			}
			//go up or down.
			else if (0 < yAdd)
			{
				// Going down returns early, so a Pitfall below does not block it. Only Bric and
				// Concrete do.
				destination = _map[(int)Math.Truncate(x), (int)Math.Truncate(y + 1)];
				if (Block.Bric == destination || Block.Concrete == destination)
				{
					return false;
				}
				return true;
			}
			else if (yAdd < 0)
			{
				// The cell holding the runner's lower edge after the move must be a Ladder or a
				// Robot. With y = 4.5 and yAdd = -0.125, that is cell 5.
				Block ladderJudge = _map[(int)Math.Truncate(x), (int)Math.Truncate(y + yAdd + 1)];
				if (Block.Ladder != ladderJudge && Block.Robot != ladderJudge)
				{
					return false;
				}
				destination = _map[(int)Math.Truncate(x), (int)Math.Truncate(y + yAdd)];
			}
			//null movement.
			else
			{
				destination = _map[(int)Math.Truncate(x), (int)Math.Truncate(y)];
			}

			//they can move.
			if (Block.Bric == destination || Block.Concrete == destination || Block.Pitfall == destination)
			{
				return false;
			}
			return true;
		}
		#endregion

		#region DoActionEvents method
		/// <summary>
		/// Do action events.
		/// </summary>
		/// <param name="currentPosition">The current position.</param>
		/// <param name="fromJustPosition">True if from just position, otherwise false.</param>
		/// <param name="toJustPosition">True if to just position, otherwise false.</param>
		/// <param name="justPosition">The just position.</param>
		/// <returns>gold counter.</returns>
		public int DoActionEvents(SpritePosition<double> currentPosition, bool fromJustPosition, bool toJustPosition, SpritePosition<double> justPosition)
		{
			int count = 0;
			int afterX = (int)currentPosition.X;
			int afterY = (int)currentPosition.Y;

			//restore the block.
			if (toJustPosition)
			{
				// Reaching a whole cell reads the underlying block before writing Runner, so gold
				// there is detected.
				_map.RestoreBlock(afterX, afterY);
				//get gold.
				Block block = _map[afterX, afterY];
				_map.SetBlock(afterX, afterY, Block.Runner);

				if (Block.Gold == block)
				{
					//get event.
					GameSound.PlaySoundEffect("GotGold");
					// Gold is cleared from the permanent layer, and the caller receives the count.
					_map.SetBlockPermanently(afterX, afterY, Block.Blank);
					_map.SetBlock(afterX, afterY, Block.Runner);
					count++;
				}
			}

			//get the item.
			Block item = _map.GetItem((int)Math.Round(currentPosition.X), (int)Math.Round(currentPosition.Y));
			switch (item)
			{
				case Block.AllBricDigger:
					// Queues every Bric cell on the map. Each then melts and restores through the
					// same counters as a normal dig.
					for (int i = 0; i < _map.XLength; i++)
					{
						for (int j = 0; j < _map.YLength; j++)
						{
							Block block = _map[i, j];
							if (Block.Bric == block)
							{
								_isMeltingAllBlocks = true;
								MeltingBlockInfo melting = new MeltingBlockInfo();
								melting.MeltingCounter = 0;
								melting.MeltingStep = _blockMeltingStep;
								melting.RestoringCounter = 0;
								melting.RestoringStep = _blockRestoringStep;
								melting.X = i;
								melting.Y = j;
								_meltingBlocks.Add(melting);
							}
						}
					}
					GameSound.PlaySoundEffect("Dig");
					_map.SetItem((int)Math.Round(currentPosition.X), (int)Math.Round(currentPosition.Y), Block.Blank);
					break;
				case Block.RunnerRunningSpeedUp:
					double speed = _speed;
					// Doubling stops once the speed reaches 1: 0.125, 0.25, 0.5, 1.
					if (_speed < 1)
					{
						speed *= 2;
					}
					// Snaps the position down to a multiple of the new speed so later steps still
					// land exactly on whole cells. With X = 3.375 and speed 0.25, Truncate(13.5) =
					// 13 gives 3.25.
					double newX = Math.Truncate(currentPosition.X / speed) * speed;
					double newY = Math.Truncate(currentPosition.Y / speed) * speed;
					// The item is checked again at the snapped position. If that rounds to another
					// cell, nothing is picked up and the speed stays the same.
					item = _map.GetItem((int)Math.Round(newX), (int)Math.Round(newY));
					if (Block.RunnerRunningSpeedUp == item)
					{
						_speed = speed;
						currentPosition.X = newX;
						currentPosition.Y = newY;
						GameSound.PlaySoundEffect("GotItem");
						_map.SetItem((int)Math.Round(currentPosition.X), (int)Math.Round(currentPosition.Y), Block.Blank);
					}
					break;
				case Block.RunnerDigSpeedUp:
					// Doubles 1/24 up to 4/3, after which one step finishes a dig. Entries already
					// queued keep the MeltingStep they were created with.
					if (_blockMeltingStep < 1)
					{
						_blockMeltingStep *= 2;
					}
					GameSound.PlaySoundEffect("GotItem");
					_map.SetItem((int)Math.Round(currentPosition.X), (int)Math.Round(currentPosition.Y), Block.Blank);
					break;
				case Block.Blank:
					break;
				default:
					GameSound.PlaySoundEffect("GotItem");
					break;
			}

			//Update the melting blocks.
			foreach (MeltingBlockInfo melting in _meltingBlocks)
			{
				//melting counter countup.
				if (melting.MeltingCounter < 1)
				{
					// The counter stops growing at 1 or more. The cell becomes DugBric only while
					// the map still shows Bric.
					melting.MeltingCounter += melting.MeltingStep;
				}
				//melt block.
				if (1 <= melting.MeltingCounter && Block.Bric == _map[melting.X, melting.Y])
				{
					_map.SetBlockPermanently(melting.X, melting.Y, Block.DugBric);
					_map.SetBlock(melting.X, melting.Y, Block.DugBric);
				}
			}

			return count;
		}
		#endregion
	}
}
