/*
 * Creates this slot's icon model. It loads the icon scene resource named by the resource
 * convention and builds its root object, then passes that object, the sound scene and the name
 * patterns to DiamondSantaIconModel, which adds the expanding-wild icons.
 */
using ReelsEngine;
using Evtero.Scene;
using Evtero.SceneV2.Resource;
using Plugin.Common.Slot.EnvironmentComponents;

namespace Plugin.Common.Slot.Slot.Slot104
{
    internal class DiamondSantaIconModelComponent : DefaultIconModelComponent
    {
        private readonly DiamondSantaSlotParameters _parameters;

        public DiamondSantaIconModelComponent(DiamondSantaSlotParameters parameters)
        {
            _parameters = parameters;
        }

        protected override IIconModel CreateIconModel()
        {
            SceneResource iconScene = _contentManager.Load<SceneResource>(_parameters.ResourceConvention.IconsSceneName);
            _icons = _sceneBuilder.BuildSceneObject<SceneObject>(_parameters.ResourceConvention.RootSceneObjectName, iconScene);
            // InitializeIcons runs after _icons is set from the new scene and before the model is
            // built from it.
            InitializeIcons();

            var convension = new DefaultIconNameConvention(_parameters.ResourceConvention.StaticIconNamePattern,
                                                           _parameters.ResourceConvention.AnimIconNamePattern);

            // _icons serves as the model's icon scene and _scene as its sound scene.
            return new DiamondSantaIconModel(_icons, _scene, convension, _parameters, _parameters.ResourceConvention.AnimationName);
        }
    }
}
