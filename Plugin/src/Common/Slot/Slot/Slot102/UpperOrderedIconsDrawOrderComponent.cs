/*
 * Orders icon drawing so that listed icons follow a fixed priority. The component installs one
 * comparer on the static icon renderer and one on the animated icon renderer, passing the same
 * list to the base as both upper lists.
 */
using System.Collections.Generic;
using Plugin.Common.Slot.Components;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Slot.Slot102
{
    internal class UpperOrderedIconsDrawOrderComponent : DefaultIconsDrawOrderComponent
    {
        public UpperOrderedIconsDrawOrderComponent(List<int> icons) : base(icons, icons)
        {
        }

        protected override void CreateStaticIconsComparer()
        {
            _gameEnvironment.IconRenderObject.IconDrawOrderComparer = new UpperOrderedIconsComparer(_upperStaticIcons);
        }

        protected override void CreateAnimIconsComparer()
        {
            _gameEnvironment.AnimIconRenderObject.IconDrawOrderComparer = new UpperOrderedIconsComparer(_upperAnimIcons);
        }
    }

    internal class UpperOrderedIconsComparer : DefaultIconsComparer
    {
        public UpperOrderedIconsComparer(List<int> upperDrawOrderIcons) : base(upperDrawOrderIcons)
        {
        }

        public override int Compare(IconsInfo a, IconsInfo b)
        {
            // IndexOf gives -1 for ids not in the list, so unlisted icons sort before every listed
            // one, and listed icons sort by their list position.
            var indA = _upperDrawOrderIcons.IndexOf(a.Id);
            var indB = _upperDrawOrderIcons.IndexOf(b.Id);

            // Equal positions, meaning the same listed id or two unlisted ids, fall back to the
            // base CompareTo.
            if (indA == indB)
                return CompareTo(a, b);

            // Example with list [7, 3]: id 7 gets 0 and id 3 gets 1, so 7 compares as -1 against
            // 3. The equal case returns above, so <= acts as <.
            return indA <= indB ? -1 : 1;
        }
    }
}
