/*
 * Installs a StickyIconsComparer, built from the upper static icons and the sticky index, as the
 * draw-order comparer for static icons in place of the default one.
 */
using System.Collections.Generic;
using ReelsEngine;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Slot.Slot97
{
    internal class HalloweenIconsDrawOrderComponent : DefaultIconsDrawOrderComponent
    {
        private readonly int _stickyIndex;

        public HalloweenIconsDrawOrderComponent(int stickyIndex, List<int> symbols) : base(symbols, null)
        {
            _stickyIndex = stickyIndex;
        }

        protected override void CreateStaticIconsComparer()
        {
            _gameEnvironment.IconRenderObject.IconDrawOrderComparer = new StickyIconsComparer(_upperStaticIcons, _stickyIndex);
        }
    }
}
