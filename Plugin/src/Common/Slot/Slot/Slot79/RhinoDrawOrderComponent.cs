/*
 * Installs a RhinoIconsComparer as the draw-order comparer on both the static and the animated
 * icon render objects of the game environment. Load must run before Initialize, because Initialize
 * reads the environment that Load stores.
 */
using System.Collections.Generic;
using Plugin.Common.Slot.Components;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Slot.Slot79
{
    internal class RhinoDrawOrderComponent : SlotComponent
    {
        private readonly List<int> _upperDrawOrderIcons;
        private readonly List<int> _reverseIcons;
        protected GameEnvironment _gameEnvironment;


        /// <summary>
        /// The two lists are kept by reference, and both comparers are given these same instances.
        /// </summary>
        public RhinoDrawOrderComponent(List<int> reverseIcons, List<int> upperDrawOrderIcons)
        {
            _reverseIcons = reverseIcons;
            _upperDrawOrderIcons = upperDrawOrderIcons;
        }
        
        public override void Load(LoadContext context)
        {
            _gameEnvironment = context.GameEnvironment;
        }

        public override void Initialize()
        {
            // Static and animated icons each get their own comparer object, built from the same
            // two lists.
            CreateStaticIconsComparer();
            CreateAnimIconsComparer();
        }

        protected void CreateStaticIconsComparer()
        {
            _gameEnvironment.IconRenderObject.IconDrawOrderComparer = new RhinoIconsComparer(_reverseIcons, _upperDrawOrderIcons);
        }

        protected void CreateAnimIconsComparer()
        {
            _gameEnvironment.AnimIconRenderObject.IconDrawOrderComparer = new RhinoIconsComparer(_reverseIcons, _upperDrawOrderIcons);
        }
    }
}
