/*
 * Supplies the initial reels shown when the game starts, taken from the start game response and
 * modified in place. Cells listed in restoredIconsIndexes are marked in a rows-by-columns map.
 * Every other cell holding the wild or a character is replaced by a random entry from LowIcons, so
 * only restored cells keep those symbols.
 */
using System;
using System.Collections.Generic;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Slot.Slot106
{
	internal class RobinHoodIconEnumeratorComponent : GameConfigIconEnumeratorComponent
	{
		private readonly RobinHoodSlotParams _slotParameters;
		private readonly RobinHoodReelParams _reelParameters;

		private readonly Random _random = new Random();

		public RobinHoodIconEnumeratorComponent(RobinHoodReelParams reelParameters, RobinHoodSlotParams slotParameters)
		{
			_reelParameters = reelParameters;
			_slotParameters = slotParameters;
		}

		protected override List<List<int>> GetInitialReels
		{
			get
			{
				var initReels = _responseWrapper.REStartGameResponse.InitialReels;
				var brokenIcons = _responseWrapper.GameResponse.lastSpinResult.restoredIconsIndexes;
				var brokenIconsMap = new bool[_slotParameters.SlotRows][];
				for (int i = 0; i < brokenIconsMap.Length; i++)
				{
					brokenIconsMap[i] = new bool[_slotParameters.SlotColumns];
				}
				if (brokenIcons != null)
				{
					foreach (var brokenIcon in brokenIcons)
					{
						// The column is the index modulo the column count, and the row is counted
						// from the bottom. For example, with 6 columns and 5 rows, index 8 gives
						// column 2 and row 5 - 1 - 1 = 3.
						var j = brokenIcon % _slotParameters.SlotColumns;
						var i = _slotParameters.SlotRows - brokenIcon / _slotParameters.SlotColumns - 1;
						brokenIconsMap[i][j] = true;
					}
				}
				for (int j = 0; j < initReels.Count; j++)
				{
					for (int i = 0; i < initReels[j].Count; i++)
					{
						if (!brokenIconsMap[j][i])
						{
							var currIcon = initReels[j][i];
							if (currIcon == _reelParameters.WildId || _reelParameters.Characters.Contains(currIcon))
							{
								initReels[j][i] = _slotParameters.LowIcons[_random.Next(0, _slotParameters.LowIcons.Count)];
							}
						}
					}
				}
				return initReels;
			}
		}
	}
}
