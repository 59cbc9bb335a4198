/*
 * Swaps icon 13 out of the reel data for one other icon, picked at random once when the enumerator
 * is built. SetSpinedReels and SetInitialReels rewrite the incoming lists in place before the base
 * enumerator reads them. Every 13 in either set therefore shows the same substitute for the
 * enumerator's lifetime.
 */
using ReelsEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.Common.Slot.Slot.Slot87
{
    class WildGrizzlyIconEnumerator : DefaultIconEnumerator
    {
        private const int START_ICON_INDEX = 3;
        private const int END_ICON_INDEX = 22; // последняя иконка персонажа строка в строку из WildGrizzlyConstants.DubleIcons
        private const int REPLACEMENT_ICON_INDEX = 13; // 'wild_faceless'
        private readonly List<int> _wildIcons;
        private readonly int _newFacelessIconIndex;

		public WildGrizzlyIconEnumerator(int reelCount, int lineCount, List<int> wildIcons) : base(reelCount, lineCount)
		{
            _wildIcons = wildIcons;
            _newFacelessIconIndex = GetNewIconIndex();
		}

        private int GetNewIconIndex()
        {
            var rnd = new Random();
            int iconIndex;

            do
            {
                // Random.Next excludes its upper bound, so draws run from 3 through 21. The loop
                // draws again on 13 or on any index in _wildIcons, such as 12 from
                // WildGrizzlySlotParams.
                iconIndex = rnd.Next(START_ICON_INDEX, END_ICON_INDEX);
            }
            while (iconIndex == REPLACEMENT_ICON_INDEX || _wildIcons.Contains(iconIndex));
            
            return iconIndex;
        }

        public override void SetSpinedReels(List<List<int>> spinedReels)
        {
            CheckFacelessIcons(spinedReels);
            base.SetSpinedReels(spinedReels);
        }

        public override void SetInitialReels(List<List<int>> initialReels)
        {
            CheckFacelessIcons(initialReels);
            base.SetInitialReels(initialReels);
        }

        private void CheckFacelessIcons(List<List<int>> reels)
        {
            for(var i = 0; i < reels.Count; i++)
            {
                for(var j = 0; j < reels[i].Count; j++)
                {
                    // The caller's list itself is changed, so whoever else holds these lists also
                    // sees the substitute.
                    if (reels[i][j] == REPLACEMENT_ICON_INDEX)
                    {
                        reels[i][j] = _newFacelessIconIndex;
                    }
                }
            }
        }
    }
}
