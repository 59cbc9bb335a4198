/*
 * Swaps in the high-icon-aware comparer for both the static and the animated icon renderers; both
 * share one high icon list, but each gets its own upper draw order list from the base component.
 */
using System.Collections.Generic;
using Evtero.Graphics;
using Plugin.Common.Slot.Slot.Slot102;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Slot.Slot109
{
    internal class Slot109UpperOrderedIconsDrawOrderComponent : UpperOrderedIconsDrawOrderComponent
    {
		private List<int> _highIcons;

        public Slot109UpperOrderedIconsDrawOrderComponent(List<int> highIcons, List<int> icons):base(icons)
        {
	        _highIcons = highIcons;
        }


		protected override void CreateStaticIconsComparer()
		{
			_gameEnvironment.IconRenderObject.IconDrawOrderComparer = new Slot109UpperOrderedIconsComparer(_highIcons, _upperStaticIcons);
		}

		protected override void CreateAnimIconsComparer()
		{
			_gameEnvironment.AnimIconRenderObject.IconDrawOrderComparer = new Slot109UpperOrderedIconsComparer(_highIcons, _upperAnimIcons);
		}
    }
}
