/*
 * Builds a RightIconModel from the configured icons scene and the sounds scene stored at Load. It
 * uses the static and animated name patterns and the single animation name from the slot's
 * resource convention.
 */
using Evtero;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot
{
    internal class RightIconModelComponent : DefaultIconModelComponent
    {
        protected SceneObject _soundsScene;

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _soundsScene = context.SoundsScene;
        }

        protected override IIconModel CreateIconModel()
        {
            // The icons scene is loaded, built from its root object and initialized before the
            // model is constructed from _icons.
            LoadIconScene();
            return new RightIconModel(_icons, _soundsScene, NameConvention, FastString.Get(_slotParams.ResourceConvention.AnimationName));
        }

        protected IIconNameConvention NameConvention
        {
            get
            {
                // A new naming convention object is created on every read, from the static and
                // animated icon patterns.
                return new DefaultIconNameConvention(_slotParams.ResourceConvention.StaticIconNamePattern,
                    _slotParams.ResourceConvention.AnimIconNamePattern);
            }
        }

        protected void LoadIconScene()
        {
            var sceneResource = _contentManager.Load<SceneResource>(_slotParams.ResourceConvention.IconsSceneName);
            _icons = _sceneBuilder.BuildSceneObject<SceneObject>(FastString.Get(_slotParams.ResourceConvention.RootSceneObjectName), sceneResource);
            InitializeIcons();
        }
    }
}
