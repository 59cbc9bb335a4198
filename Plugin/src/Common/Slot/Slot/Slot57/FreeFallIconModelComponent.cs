/*
 * Loads the icons scene resource, builds the root icon object from it and initializes the icons.
 * It then wraps them in a FreeFallIconModel using the current scene for sounds.
 */
using Evtero.Scene;
using Evtero.SceneV2.Resource;
using ReelsEngine;
using Plugin.Common.Slot.EnvironmentComponents;

namespace Plugin.Common.Slot.Slot.Slot57
{
    internal class FreeFallIconModelComponent : DefaultIconModelComponent
    {
        protected override IIconModel CreateIconModel()
        {
            var iconsScene = _contentManager.Load<SceneResource>(_slotParams.ResourceConvention.IconsSceneName);
            _icons = _sceneBuilder.BuildSceneObject<SceneObject>(_slotParams.ResourceConvention.RootSceneObjectName, iconsScene);
            InitializeIcons();

            // The animation names are given as anim1 then anim0, the reverse of the order passed
            // to the action plan builder.
            return new FreeFallIconModel(_icons, _scene, IconNameConvention, _slotParams.LongIcons, "anim1", "anim0");
        }
    }
}
