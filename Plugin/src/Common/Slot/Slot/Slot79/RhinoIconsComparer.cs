/*
 * Orders icons so that any icon in the reverse list comes after every other icon. Two reversed
 * icons are compared with their arguments swapped, and all other pairs fall back to the default
 * comparer.
 */
#region Using Directives

using System.Collections.Generic;
using ReelsEngine.ReelsSceneObjects;

#endregion

namespace Plugin.Common.Slot.Slot.Slot79
{
    internal class RhinoIconsComparer : DefaultIconsComparer
    {
        private readonly List<int> _reverseIcons;

        public RhinoIconsComparer(List<int> reverseIcons, List<int> upperDrawOrderIcons) : base(upperDrawOrderIcons)
        {
            _reverseIcons = reverseIcons;
        }

        public override int Compare(IconsInfo a,IconsInfo b)
        {
            bool aInReverse = _reverseIcons.Contains(a.Id);
            bool bInReverse = _reverseIcons.Contains(b.Id);
            if (aInReverse && bInReverse)
            {
                // Swapping the arguments inverts the order among reversed icons.
                return CompareTo(b, a);
            }
            if (aInReverse)
            {
                return 1;
            }
            if (bInReverse)
            {
                return -1;
            }
            return base.Compare(a, b);
        }
    }
}
