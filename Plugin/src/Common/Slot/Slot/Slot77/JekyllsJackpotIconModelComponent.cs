/*
 * Overrides the default icon model component's factory so the game uses its own icon model, built
 * from an icons scene loaded and set up just as the default does.
 */
using Evtero;
using Evtero.Scene;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot77 {
    internal class JekyllsJackpotIconModelComponent : DefaultIconModelComponent {
        /// <summary>
        /// Builds the icon scene as the default component would, but returns the game's own icon
        /// model.
        /// </summary>
        protected override IIconModel CreateIconModel() {
            var resource = _contentManager.Load<Evtero.SceneV2.Resource.SceneResource>(_slotParams.ResourceConvention.IconsSceneName, null);
            // The root object name from the resource convention picks which object of the loaded
            // scene becomes _icons.
            _icons = _sceneBuilder.BuildSceneObject<SceneObject>((FastString)_slotParams.ResourceConvention.RootSceneObjectName, resource);

            InitializeIcons();
            // The convention is built from the static and the animated icon name patterns, passed
            // in that order.
            IIconNameConvention convention = new DefaultIconNameConvention(_slotParams.ResourceConvention.StaticIconNamePattern, _slotParams.ResourceConvention.AnimIconNamePattern);
            return new JekyllsJackpotIconModel(_icons, _scene, _slotParams, convention);
        }
    }
}
