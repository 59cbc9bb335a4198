/*
 * Extends the start slot animation with a fade overlay, built with 0.6, which is added as a child
 * of the scene object after base initialization. The overlay is removed again before the base
 * resources are released. Both steps are skipped when there is no scene object.
 */
using Evtero;
using Evtero.Graphics;
using Evtero.Scene;
using Slots.Common;
using Slots.Common.Utils;

namespace Plugin.Common.Slot.Slot.Slot72
{
    class Slot72StartSlotAnimationComponent : StartSlotAnimationComponent
    {
        FadeSceneObject _fadeScene;

        public Slot72StartSlotAnimationComponent()
            : base("anim", true)
        {

        }

        public override void Initialize()
        {
            base.Initialize();
            if (_sceneObject == null)
                return;

            _fadeScene = new FadeSceneObject(_sceneObject.Game, _sceneObject.ContentManager, 0.6f);
            _sceneObject.AddChild(_fadeScene);
        }

        protected override void FreeResources()
        {
            if (_sceneObject != null)
            {
                // Removing with ClearComponent and nulling the field undoes the child added in
                // Initialize.
                _sceneObject.RemoveChild(_fadeScene, ComponentRemoveMode.ClearComponent);
                _fadeScene = null;
            }
            base.FreeResources();
        }
    }
}
