/*
 * Orders icons for drawing by their position in the upper draw order list. Icons at the same
 * position, or both in the high icon list, fall back to the default comparison. An id missing from
 * the list gets -1 and so sorts before listed ones: with list [4, 9], ids 9 and 4 give 1.
 */
using System.Collections.Generic;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Slot.Slot109
{
    internal class Slot109UpperOrderedIconsComparer : Slot102.UpperOrderedIconsComparer
    {
        private readonly List<int> _highIcons;

        public Slot109UpperOrderedIconsComparer(List<int> highIcons, List<int> upperDrawOrderIcons) : base(upperDrawOrderIcons)
        {
            _highIcons = highIcons;
        }

        public override int Compare(IconsInfo a, IconsInfo b)
        {
	        var aiLessThen = _upperDrawOrderIcons.IndexOf(a.Id);
	        var biLessThen = _upperDrawOrderIcons.IndexOf(b.Id);

	        if (aiLessThen == biLessThen || (_highIcons.Contains(a.Id) && _highIcons.Contains(b.Id)))
	        {
		        return DefaultIconsComparer.CompareTo(a, b);
	        }

	        if (aiLessThen <= biLessThen)
	        {
		        return -1;
	        }

	        return 1;
		}
    }
}
