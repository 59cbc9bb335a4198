/*
 * Installs DefaultIconsComparer draw-order comparers on the game's static and animated icon
 * renderers when the component initializes. Load must run first, because Initialize reaches the
 * renderers through the stored game environment. The static renderer always gets a comparer; the
 * animated renderer gets one only when an upper animated list was supplied.
 */
using System.Collections.Generic;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero;
using ReelsEngine.ReelsSceneObjects;
using Plugin.Common.Slot.Components;





namespace Plugin.Common.Slot.Slot {
    class DefaultIconsDrawOrderComponent : SlotComponent {
        protected GameEnvironment _gameEnvironment;
        protected readonly List<int> _upperStaticIcons;
        protected readonly List<int> _upperAnimIcons;


        public DefaultIconsDrawOrderComponent(List<int> upperStaticIcons, List<int> upperAnimIcons = null) {
            _upperStaticIcons = upperStaticIcons;
            _upperAnimIcons = upperAnimIcons;
        }

        /// <summary>
        /// Leaves _upperAnimIcons null, so CreateAnimIconsComparer leaves the animated renderer's
        /// comparer unchanged. The static comparer then has an empty upper list and orders purely
        /// by position.
        /// </summary>
        public DefaultIconsDrawOrderComponent() {
            _upperStaticIcons = new List<int>();
        }

        public override void Load(LoadContext context) {
            _gameEnvironment = context.GameEnvironment;
        }

        public override void Initialize() {
            CreateStaticIconsComparer();
            CreateAnimIconsComparer();
        }

        protected virtual void CreateAnimIconsComparer() {
            if (_upperAnimIcons != null)
                _gameEnvironment.AnimIconRenderObject.IconDrawOrderComparer = new DefaultIconsComparer(_upperAnimIcons);
        }

        protected virtual void CreateStaticIconsComparer() {
            _gameEnvironment.IconRenderObject.IconDrawOrderComparer = new DefaultIconsComparer(_upperStaticIcons);
        }
    }
}
