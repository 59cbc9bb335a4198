/*
 * Builds the icon model by loading the icons scene resource, building its root object and
 * initializing it, then wrapping it in an AdvancedIconModel that also gets the resource, the scene
 * builder and a name convention made from the static and animated icon name patterns.
 */
using Evtero.Content;
using Evtero.FileSystem;
using Evtero.SceneV2.Resource;
using Plugin.Common.NameConventions;
using Plugin.Common.Slot.Slot;
using ReelsEngine;

namespace Plugin.Common.Slot.EnvironmentComponents
{
    
    public class AdvancedIconModelComponent : DefaultIconModelComponent
    {
        protected override IIconModel CreateIconModel()
        {
            var resource = _contentManager.Load<SceneResource>(_slotParams.ResourceConvention.IconsSceneName);
            // Overwrites the _icons that ProcessEnvironment took from IconRenderObject, so the
            // inherited Unload and Dispose act on this newly built object.
            _icons = _sceneBuilder.BuildSceneObject<Evtero.Scene.SceneObject>(_slotParams.ResourceConvention.RootSceneObjectName, resource);
            InitializeIcons();
            IIconNameConvention convention = new ReelsEngine.DefaultIconNameConvention(_slotParams.ResourceConvention.StaticIconNamePattern, _slotParams.ResourceConvention.AnimIconNamePattern);
            return new AdvancedIconModel(_icons, _scene, resource, _sceneBuilder, convention, _slotParams);
        }
    }
}
