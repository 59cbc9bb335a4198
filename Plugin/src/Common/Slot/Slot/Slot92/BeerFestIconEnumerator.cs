/*
 * Icon enumerator for BeerFest reels, built on the long-icon enumerator. GetNext passes any index
 * found in the long-icon list through LongIconLineUtils.GetLongIconIndex. SetWinTapes edits a copy
 * of a reel's tapes before handing it to the base. In that copy, paired wilds fold to their
 * partner index, other values above MAX_ICON_INDEX become a random ordinary icon, and one
 * long-icon cell may be blanked to -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.Common.Slot.LongIcons;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot92
{
    class BeerFestIconEnumerator : LongIconEnumerator
    {
        private readonly List<int> _longIconIndexes;
        private readonly Random _random = new Random();
        public BeerFestIconEnumerator(int reelCount, int lineCount, List<IconDescr> longIcons)
            : base(reelCount, lineCount, longIcons)
        {
            _longIconIndexes = longIcons.Select(icon => icon.IconIndex).ToList();
        }

        public override int GetNext(int reelIndex, uint enumerationIndex)
        {
            int iconIndex = base.GetNext(reelIndex, enumerationIndex);
            if (_longIconIndexes.Contains(iconIndex))
            {
                iconIndex = LongIconLineUtils.GetLongIconIndex(iconIndex);
            }
            return iconIndex;
        }
        
        public override void SetWinTapes(int reel, IEnumerable<int> tapes)
        {
            // Check for cloning wilds in winlines
            int[] newTapes = tapes.ToArray();
            for (int index = 0; index < newTapes.Length; index++)
            {
                int icon = newTapes[index];
                // Cloning case
                if (icon == BeerFestConstants.RANDOM_WILD_ICONS.Item2)
                {
                    newTapes[index] = BeerFestConstants.RANDOM_WILD_ICONS.Item1;
                    continue;
                }

                if (icon == BeerFestConstants.CLONING_WILD_ICONS.Item2)
                {
                    newTapes[index] = BeerFestConstants.CLONING_WILD_ICONS.Item1;
                    continue;
                }

                // to long animation case
                if (icon > BeerFestConstants.MAX_ICON_INDEX && icon != BeerFestConstants.RANDOM_WILD_ICONS.Item2)
                {
                    int randIndex = _random.Next(0, BeerFestConstants.ORDINARY_ICONS_INDEXES.Count);
                    newTapes[index] = BeerFestConstants.ORDINARY_ICONS_INDEXES[randIndex];
                }

                if (!_longIconIndexes.Contains(icon))
                    continue;

                // Blanks the second-to-last cell when it and both neighbours hold the same long
                // icon and the first cell differs; for example, tapes [8,3,3,3] become [8,3,-1,3].
                // The left neighbour is read from newTapes, which earlier iterations may have
                // rewritten.
                bool canAnimateIfWW = index == newTapes.Length - 2 && icon == newTapes[index + 1] &&
                                      icon == newTapes[index - 1] && (icon != newTapes[0]);
                if (canAnimateIfWW)
                {
                    newTapes[index] = -1;
                }
            }
            base.SetWinTapes(reel, newTapes);
        }
    }
}
