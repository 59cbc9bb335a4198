/*
 * Replaces the base icon model creation: the icons scene resource is loaded, its root object is
 * built into _icons and initialised, and the returned model combines those icons with the main
 * scene and a static/animated name convention.
 */
using Evtero;
using Evtero.Scene;
using Evtero.SceneV2.Resource;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot102
{
    /// <summary>
    /// Builds icons from the icons scene and uses a RightIconModel with the single configured
    /// animation name.
    /// </summary>
    internal class MoonlightSantaIconModelComponent : DefaultIconModelComponent
    {
        protected override IIconModel CreateIconModel()
        {
            SceneResource resource = _contentManager.Load<SceneResource>(_slotParams.ResourceConvention.IconsSceneName);
            _icons = _sceneBuilder.BuildSceneObject<SceneObject>(_slotParams.ResourceConvention.RootSceneObjectName, resource);
            // InitializeIcons runs after _icons is built and before the model is created.
            InitializeIcons();

            IIconNameConvention convention = new DefaultIconNameConvention(_slotParams.ResourceConvention.StaticIconNamePattern, _slotParams.ResourceConvention.AnimIconNamePattern);
            return new RightIconModel(_icons, _scene, convention, new[] { (FastString)_slotParams.ResourceConvention.AnimationName });
        } 
    }
}
