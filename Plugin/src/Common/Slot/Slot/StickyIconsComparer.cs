/*
 * Orders icons so that those whose Id equals the sticky index compare greater than any other icon.
 * Two sticky icons fall back to CompareTo, and all others use the default comparer. For example, a
 * sticky a against a plain b returns 1, which places a after b in an ascending sort.
 */
using System.Collections.Generic;

using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Slot
{
    internal class StickyIconsComparer : DefaultIconsComparer
    {
        private readonly int _skickyIndex;

        public StickyIconsComparer(List<int> upperDrawOrderIcons, int skickyIndex) : base(upperDrawOrderIcons)
        {
            _skickyIndex = skickyIndex;
        }

        public override int Compare(IconsInfo a, IconsInfo b)
        {
            bool aIsSticky = a.Id == _skickyIndex;
            bool bIsSticky = b.Id == _skickyIndex;

            if (aIsSticky && bIsSticky)
            {
                return CompareTo(a, b);
            }

            if (aIsSticky)
            {
                return 1;
            }

            if (bIsSticky)
            {
                return -1;
            }

            return base.Compare(a, b);
        }
    }
}
