/*
 * Loads the icons scene resource, builds and initializes its root scene object, then wraps that
 * object in a KingGoldIconModel together with the slot scene, naming convention, long icons and
 * animation name.
 */
using BrivaRix.Common.Utils;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine;
using ReelsEngine.Components;

namespace Plugin.Common.Slot.Slot.Slot69
{
    class KingGoldIconModelComponent : DefaultIconModelComponent
    {
        protected override IIconModel CreateIconModel()
        {
            var iconScene = _contentManager.Load<Evtero.SceneV2.Resource.SceneResource>(_slotParams.ResourceConvention.IconsSceneName);
            _icons = _sceneBuilder.BuildSceneObject<Evtero.Scene.SceneObject>(_slotParams.ResourceConvention.RootSceneObjectName, iconScene);
            _icons.Initialize();
            return new KingGoldIconModel(_icons, _scene, IconNameConvention, _slotParams.LongIcons, _slotParams.ResourceConvention.AnimationName);
        }
    }
}
