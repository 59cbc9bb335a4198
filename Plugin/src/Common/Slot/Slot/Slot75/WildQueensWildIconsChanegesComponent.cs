/*
 * When free spins end, every stopped cell is scanned, and icons with index 3 or 4 get
 * DrawableIndex 2. Load stores the game, environment and params. Initialize takes the reel engine
 * from the environment, so Load and Initialize must both run before the event fires.
 */
using System.Linq;
using Plugin.Common.Slot.Components;
using ReelsEngine.BaseGame;
using ReelsEngine.Components;

namespace Plugin.Common.Slot.Slot.Slot75
{
	internal class WildQueensWildIconsChanegesComponent : SlotComponent
	{
		private ReelsEngine.BaseGame.BaseReelsGame _baseReelsGame;
		private GameEnvironment _gameEnvironment;
		private IGraphicsSlotParams _slotParams;

		private readonly int[] _freeSpinsWilds = { 3, 4 };
		private ReelsEngine.ReelEngine _reelEngine;

		public override void Load(LoadContext context)
		{
			_gameEnvironment = context.GameEnvironment;
			_baseReelsGame = context.ReelsGame;
			_slotParams = context.SlotParams;
		}

		public override void Initialize()
		{
			_reelEngine = _gameEnvironment.ReelEngine;
		}

		public override void Subscribe()
		{
			_baseReelsGame.EndFreeSpins += OnEndFreeSpins;
		}

		public override void Unsubscribe()
		{
			// The null check covers Unsubscribe being called without Load.
			if (_baseReelsGame != null)
			{
				_baseReelsGame.EndFreeSpins -= OnEndFreeSpins;
			}
		}

		private void OnEndFreeSpins(ReelsEngine.EventArgs.FreeSpins.End end)
		{
			// Rows are bounded by SlotRows and reels by SlotColumns. The engine is queried as
			// (reel, row).
			for (int row = 0; row < _slotParams.SlotRows; row++)
			{
				for (int reel = 0; reel < _slotParams.SlotColumns; reel++)
				{
					if (_freeSpinsWilds.Contains(_reelEngine.GetStopedIconIndex(reel, row)))
					{
						_reelEngine.GetStopedEntity(reel, row).AddComponent(ComponentNames.DrawableIndex, 2);
					}
				}
			}
		}
	}
}
