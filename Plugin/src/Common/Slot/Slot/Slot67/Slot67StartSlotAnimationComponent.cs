/*
 * Start animation component that plays "anim". It adds a fade overlay to its scene object when it
 * has one and disposes that overlay before the base frees its resources.
 */
using Evtero;
using Slots.Common.Utils;
using Evtero.Scene;

namespace Plugin.Common.Slot.Slot.Slot67
{
    class Slot67StartSlotAnimationComponent : StartSlotAnimationComponent
    {
        private FadeSceneObject _fadeScene;

        public Slot67StartSlotAnimationComponent()
            : base("anim", true)
        {
        }

        public override void Initialize()
        {
            base.Initialize();
            // Without a scene object from the base, no fade overlay is created, and FreeResources
            // skips removing it.
            if (_sceneObject == null)
            {
                return;
            }
            _fadeScene = new FadeSceneObject(_sceneObject.Game, _sceneObject.ContentManager, 0.6f);
            _sceneObject.AddChild(_fadeScene);
        }

        protected override void FreeResources()
        {
            if (_sceneObject != null)
            {
                // The overlay is removed with dispose mode and the field cleared before the base
                // frees its own resources.
                _sceneObject.RemoveChild(_fadeScene, ComponentRemoveMode.Dispose);
                _fadeScene = null;
            }
            base.FreeResources();
        }
    }
}
