/*
 * Sorts icons so that bonus icons (id 1) come after all other icons. Icons of the same kind are
 * ordered by X and then by Y.
 */
using System.Collections.Generic;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Slot.Slot80
{
    internal class WildMonkeysIconDrawOrderComparer : IComparer<IconsInfo>
    {
        public int Compare(IconsInfo a, IconsInfo b)
        {
            var aIsBonusIcon = WildMonkeysConstants.BONUS_ICON_INDEX == a.Id;
            var bIsBonusIcon = WildMonkeysConstants.BONUS_ICON_INDEX == b.Id;
            if (aIsBonusIcon == bIsBonusIcon)
            {
                var posX = a.Position.X.CompareTo(b.Position.X);
                return posX != 0 ? posX : a.Position.Y.CompareTo(b.Position.Y);
            }
            // For example, a bonus icon at X 0 still sorts after a regular icon at X 500.
            return aIsBonusIcon ? 1 : -1;
        }
    }
}
