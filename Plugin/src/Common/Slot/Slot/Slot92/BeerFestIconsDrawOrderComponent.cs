/*
 * Swaps the base component's static-icon comparer for one built from the upper static icons and
 * the sticky transformation index, and otherwise keeps the base draw-order behaviour.
 */
using ReelsEngine;
using ReelsEngine.ReelsSceneObjects;
using System.Collections.Generic;

namespace Plugin.Common.Slot.Slot.Slot92
{
    /// <summary>
    /// Draw order in which sticky icons are sorted using STICKY_TRANSFORMATION_INDEX, 29.
    /// </summary>
    class BeerFestIconsDrawOrderComponent : DefaultIconsDrawOrderComponent
    {
        public BeerFestIconsDrawOrderComponent(List<int> upperStaticIcons, List<int> upperAnimIcons = null) : base(upperStaticIcons, upperAnimIcons)
        {
        }

        protected override void CreateStaticIconsComparer()
        {
            // Assigning to the shared IconRenderObject replaces any comparer set there earlier, so
            // icon drawing that reads it uses this one.
            _gameEnvironment.IconRenderObject.IconDrawOrderComparer = new StickyIconsComparer(_upperStaticIcons, BeerFestConstants.STICKY_TRANSFORMATION_INDEX);
        }
    }
}
