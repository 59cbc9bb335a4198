/*
 * Builds the Slot83 icon model. It loads the icons scene named by the resource convention and
 * builds its root object into _icons. It then runs InitializeIcons and passes everything to
 * MagicShowIconModel, whose constructor registers the extra cloning clips.
 */
using ReelsEngine;
using Evtero.Scene;
using System.IO;
using Evtero.SceneV2.Resource;
using Plugin.Common.Slot.EnvironmentComponents;

namespace Plugin.Common.Slot.Slot.Slot83
{

    internal class MagicShowIconModelComponent : DefaultIconModelComponent
    {
        protected override IIconModel CreateIconModel()
        {
            var iconsScene = _contentManager.Load<SceneResource>(_slotParams.ResourceConvention.IconsSceneName, null);
            _icons = _sceneBuilder.BuildSceneObject<SceneObject>(new Evtero.FastString(_slotParams.ResourceConvention.RootSceneObjectName), iconsScene);
            // Runs after _icons is assigned, so initialization works on the newly built scene
            // object.
            InitializeIcons();

            var iconNameConvention = new DefaultIconNameConvention(_slotParams.ResourceConvention.StaticIconNamePattern, _slotParams.ResourceConvention.AnimIconNamePattern);
            return new MagicShowIconModel(_icons, _scene, iconNameConvention, _slotParams.LongIcons, new Evtero.FastString(_slotParams.ResourceConvention.AnimationName));
        }
    }
}
