/*
 * Builds the icon model for this slot. It loads the icons scene resource named by the resource
 * convention, builds its root object into _icons and initializes the icons. It then wraps them in
 * a WildGrizzlyIconModel together with a static/anim name convention, the long icons and the
 * animation name.
 */
using ReelsEngine;
using Plugin.Common.Slot.EnvironmentComponents;

namespace Plugin.Common.Slot.Slot.Slot87
{
    class WildGrizzlyIconModelComponent : DefaultIconModelComponent
    {
        protected override IIconModel CreateIconModel()
        {
            var scene = _contentManager.Load<Evtero.SceneV2.Resource.SceneResource>(_slotParams.ResourceConvention.IconsSceneName);
            _icons = _sceneBuilder.BuildSceneObject<Evtero.Scene.SceneObject>(_slotParams.ResourceConvention.RootSceneObjectName, scene);
            InitializeIcons();
            var iconNameConvention = new DefaultIconNameConvention(_slotParams.ResourceConvention.StaticIconNamePattern, _slotParams.ResourceConvention.AnimIconNamePattern);

            return new WildGrizzlyIconModel(_icons, _scene, iconNameConvention, _slotParams.LongIcons, _slotParams.ResourceConvention.AnimationName);
        }
    }
}
