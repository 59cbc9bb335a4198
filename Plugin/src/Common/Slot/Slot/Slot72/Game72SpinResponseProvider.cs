/*
 * Rewrites symbol ids in each converted spin response before it is returned. On the middle reel
 * symbol 2 becomes 11, and on reels 1 and 3 a partial run of symbol 2 is extended to four cells.
 * Symbol 3 is then either extended and renamed per reel, or left as is while empty cells get
 * random ids. That choice depends on the free-spin count and gift flag kept from the previous
 * response, so responses must pass through in spin order.
 */
using System;
using System.Collections.Generic;
using Plugin.Common.Slot.ReelNetAPI;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot72
{
	class Game72SpinResponseProvider: SpinResponseProvider
	{
		/// <summary>
		/// Empty cells (id 0) are filled from here with Next(4, 10), which yields ids 4 to 9.
		/// </summary>
		Random _rnd = new Random();
		int _previousFreeSpins = 0;
		bool _previousGiftSpinFlag = false;

	    public override SpinResponse ConvertObject (Slots.Common.Plugin.Model.SpinGameResponse obj)
	    {
			SpinResponse result = base.ConvertObject (obj);

	        ReplaceReelSymbols (result.ViewReels[2], 2, 11);
	        ReplaceStartSymbols (result.ViewReels[1], 2, 4);
	        ReplaceStartSymbols (result.ViewReels[3], 2, 4);

			//empty reel replace only on sim respin(without next gift icon), on gift and on free spin start
	        if ((result.CurrentFreeSpins > 0 && !result.IsNextSpinWillBeGift && !_previousGiftSpinFlag && result.TotalFreeSpins != result.CurrentFreeSpins) ||
	            (_previousFreeSpins == 1 && result.CurrentFreeSpins == 0 && !_previousGiftSpinFlag))
	        {
	            // ReplaceStartSymbols runs before the renames because it looks for id 3.
	            // Afterwards 3 becomes 12 on reels 0 and 4, 13 on reels 1 and 3, and 14 on reel 2.
	            ReplaceStartSymbols (result.ViewReels[0], 3, 3);
	            ReplaceReelSymbols (result.ViewReels[0], 3, 12);
	            ReplaceStartSymbols (result.ViewReels[1], 3, 4);
	            ReplaceReelSymbols (result.ViewReels[1], 3, 13);
	            ReplaceReelSymbols (result.ViewReels[2], 3, 14);
	            ReplaceStartSymbols (result.ViewReels[3], 3, 4);
	            ReplaceReelSymbols (result.ViewReels[3], 3, 13);
	            ReplaceStartSymbols (result.ViewReels[4], 3, 3);
	            ReplaceReelSymbols (result.ViewReels[4], 3, 12);
	        }
            else
            {
                ReplaceFakeSymbols(result);
            }

			// Saved last so that the next call tests its condition against this response.
			_previousGiftSpinFlag = result.IsNextSpinWillBeGift;
			_previousFreeSpins = result.CurrentFreeSpins;
			return result;
	    }

		void ReplaceFakeSymbols(SpinResponse response)
		{
			for(int i = 0; i < response.ViewReels.Count; ++i)
			{
				for(int j = 0; j < response.ViewReels[i].Count; ++j)
				{
					if(response.ViewReels[i][j] == 0)
					{
						response.ViewReels[i][j] = _rnd.Next(4, 10);
					}
				}
			}
		}

		/// <summary>
		/// Extends a run. If the reel holds between 1 and maxSymbolsPerReel - 1 copies of icoId,
		/// and the cell at Count - maxSymbolsPerReel holds it, the cells before that one are
		/// overwritten going toward index 0 until the count reaches the maximum. Example with Count
		/// 6 and max 4: [0,0,2,2,0,0] has 2 copies and index 2 holds 2, so indexes 1 and 0 become
		/// 2. The zeros left at 4 and 5 then get random ids from 4 to 9.
		/// </summary>
		void ReplaceStartSymbols (List<int> reelSymbols, int icoId, int maxSymbolsPerReel)
		{
			int icoCount = 0;
			for(int i = 0; i < reelSymbols.Count; ++i)
			{
				if(reelSymbols[i] == icoId)
				{
					icoCount++;
				}
			}

			if(icoCount < maxSymbolsPerReel && icoCount > 0)
			{
				if(reelSymbols[reelSymbols.Count - maxSymbolsPerReel] == icoId)
				{
					for(int i = reelSymbols.Count - maxSymbolsPerReel - 1; i >= 0; --i)
					{
						reelSymbols[i] = icoId;
						icoCount++;
						if(icoCount == maxSymbolsPerReel)
						{
							break;
						}
					}
				}
			}

			for(int i = 0; i < reelSymbols.Count; ++i)
			{
				if(reelSymbols[i] == 0)
				{
					reelSymbols[i] = _rnd.Next(4, 10);
				}
			}
		}

		void ReplaceReelSymbols(List<int> reelSymbols, int icoId, int newIconId)
        {
            for (int i = 0; i < reelSymbols.Count; ++i)
            {
                if (reelSymbols[i] == icoId)
                {
                    reelSymbols[i] = newIconId;
                }
            }
        }
	}
}
