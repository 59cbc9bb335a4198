/*
 * Owns the scene object that holds the static icons and turns it into the environment's icon
 * model. Load captures the scene, content manager, scene builder and slot params.
 * ProcessEnvironment builds the icons object from the icons scene resource, initializes it and
 * wraps it in a DefaultIconModel. Unload deinitializes it and drops the captured services, and
 * Dispose releases it.
 */
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Plugin.Common.NameConventions;
using Plugin.Common.Slot.Slot;
using ReelsEngine;

namespace Plugin.Common.Slot.EnvironmentComponents
{
    public class DefaultIconModelComponent : EnvironmentComponent
    {
        protected SceneObject _scene;
        protected IContentManager _contentManager;
        protected SceneBuilder _sceneBuilder;
        protected IGraphicsSlotParams _slotParams;

        protected SceneObject _icons;

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            // The default and advanced CreateIconModel both replace this value with a newly built
            // object.
            _icons = (SceneObject)environment.IconRenderObject;
            environment.IconModel = CreateIconModel();
        }

        public override void Load(Slot.LoadContext context)
        {
            _scene = context.Scene;
            _contentManager = context.ContentManager;
            _sceneBuilder = context.SceneBuilder;
            _slotParams = context.SlotParams;
        }

        public override void Unload(Slot.LoadContext context)
        {
            if (_icons != null)
            {
                _icons.Deinitialize();
            }
            // _slotParams is kept, so IconNameConvention still works after Unload.
            _scene = null;
            _contentManager = null;
            _sceneBuilder = null;
        }

        public void InitializeIcons()
        {   
            _icons.Initialize();
        }

        public override void Dispose()
        {
            _icons.Release();
        }

        protected IIconNameConvention IconNameConvention
        {
            get { return NameConvention.GetDefaultIconConvention(_slotParams); }
        }

        protected virtual IIconModel CreateIconModel()
        {
            var resource = _contentManager.Load<SceneResource>(_slotParams.ResourceConvention.IconsSceneName);
            _icons = _sceneBuilder.BuildSceneObject<SceneObject>(_slotParams.ResourceConvention.RootSceneObjectName, resource);
            InitializeIcons();
            // The model gets the convention's AnimationName as its single animation name, along
            // with the long-icon settings from the slot params.
            return new DefaultIconModel(_icons, _scene, IconNameConvention, _slotParams.LongIcons, new FastString[] { _slotParams.ResourceConvention.AnimationName });
        }

        public void DeinitilizeIcons()
        {
            _icons.Deinitialize();
        }
    }
}
