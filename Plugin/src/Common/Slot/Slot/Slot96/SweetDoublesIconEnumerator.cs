/*
 * Makes a group of reels show the same spinning icons. The lowest reel given to SetSpecificReels
 * draws normally and the others repeat its latest icon until ResetSpecificReels. The lowest reel
 * must be asked before the others for the icons to match.
 */
using System.Collections.Generic;
using System.Linq;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot96
{
	internal class SweetDoublesIconEnumerator : DefaultIconEnumerator
	{
		private List<int> _reels = new List<int>();
		private int _doublesIconIndex;
		private int _firstSpecificReel;

		public SweetDoublesIconEnumerator(int reelCount, int lineCount) : base(reelCount, lineCount)
		{
		}

		public void SetSpecificReels(IEnumerable<int> reels)
		{
			_reels = new List<int>(reels);
			if (_reels.Count > 0)
			{
				_firstSpecificReel = _reels.Min();
			}
		}

		public void ResetSpecificReels()
		{
			_reels.Clear();
			_doublesIconIndex = -1;
			_firstSpecificReel = -1;
		}

		public override int GetNext(int reelIndex, uint enumerationIndex)
		{
			if (_reels.Contains(reelIndex))
			{
				if (reelIndex == _firstSpecificReel)
				{
					var icon = base.GetNext(reelIndex, enumerationIndex);
					_doublesIconIndex = icon;
					return icon;
				}
				// An index of 0, or the -1 left by a reset, is not repeated; such reels draw from
				// the base enumerator.
				if (_doublesIconIndex > 0)
				{
					return _doublesIconIndex;
				}
			}

			return base.GetNext(reelIndex, enumerationIndex);
		}
	}
}
