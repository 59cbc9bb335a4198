/*
 * Supplies the icon model for slots with long icons. It loads the icons scene resource, builds its
 * root object into _icons and runs InitializeIcons before passing _icons to the LongIconModel. The
 * model also gets the sound scene, a name convention built from the static and animated name
 * patterns, and the configured long icons.
 */
using Evtero;
using Evtero.SceneV2.Resource;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine;

namespace Plugin.Common.Slot.LongIcons
{
    // класс не отличается от дефолтного, только создается другая модель иконок.
    internal class LongIconModelComponent : DefaultIconModelComponent
    {
        protected override IIconModel CreateIconModel()
        {
            BuildIcons();
            InitializeIcons();
            IIconNameConvention nameConvention = new DefaultIconNameConvention(_slotParams.ResourceConvention.StaticIconNamePattern,
                _slotParams.ResourceConvention.AnimIconNamePattern);
            return new LongIconModel(_icons, _scene, nameConvention, _slotParams.LongIcons,
                _slotParams.ResourceConvention.AnimationName);
        }

        private void BuildIcons()
        {
            var iconsScene = _contentManager.Load<SceneResource>(_slotParams.ResourceConvention.IconsSceneName);
            _icons = _sceneBuilder.BuildSceneObject<Evtero.Scene.SceneObject>(_slotParams.ResourceConvention.RootSceneObjectName, iconsScene);
        }
    }
}
