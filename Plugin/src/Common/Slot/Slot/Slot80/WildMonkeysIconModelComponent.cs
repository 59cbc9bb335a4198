/*
 * Builds the icons scene from its resource, initializes it, and wraps it in a WildMonkeysIconModel
 * with a name convention made from the static and animated icon patterns.
 */
using Evtero.SceneV2.Resource;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot80
{
    internal class WildMonkeysIconModelComponent : Plugin.Common.Slot.EnvironmentComponents.DefaultIconModelComponent
    {
        protected override IIconModel CreateIconModel()
        {
            SceneResource sceneResource = _contentManager.Load<SceneResource>(_slotParams.ResourceConvention.IconsSceneName);
            _icons = _sceneBuilder.BuildSceneObject<Evtero.Scene.SceneObject>(_slotParams.ResourceConvention.RootSceneObjectName, sceneResource);
            InitializeIcons();

            IIconNameConvention nameConvention = new DefaultIconNameConvention(
                _slotParams.ResourceConvention.StaticIconNamePattern,
                _slotParams.ResourceConvention.AnimIconNamePattern);
            // The single animation name passed here is the one the model uses for every icon it
            // rebuilds.
            return new WildMonkeysIconModel(_icons, _scene, nameConvention, _slotParams.LongIcons, _slotParams.ResourceConvention.AnimationName);
        }
    }
}
