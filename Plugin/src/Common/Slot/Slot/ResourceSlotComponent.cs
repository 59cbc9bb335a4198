/*
 * Holds the slot scene and the icon model so that their resources can be switched on and off
 * together. The scene comes from Load and the icon model from the constructor. InitializeResources
 * and DeinitializeResources act on the scene only when one was loaded, but always act on the icon
 * model. Unload clears both references, so neither method may be called after it.
 */
using Evtero;
using Evtero.Scene;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;

namespace Plugin.Common.Slot.Slot
{
    public class ResourceSlotComponent: SlotComponent
    {
        DefaultIconModelComponent _iconModelComponent;
        SceneObject _slot;

        /// <summary>
        /// The Resource type makes SlotComponentContainer list this component in
        /// ResourceComponents.
        /// </summary>
        public override ComponentResponsibilityType Type
        {
            get { return ComponentResponsibilityType.Resource; }
        }

        public ResourceSlotComponent(DefaultIconModelComponent iconModelComponent)
        {
            _iconModelComponent = iconModelComponent;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _slot = context.Scene;
        }

        public void DeinitializeResources()
        {
            if (_slot != null)
            {                
                _slot.Deinitialize();
            }

            _iconModelComponent.DeinitilizeIcons();
        }

        public void InitializeResources()
        {
            if (_slot != null)
            {
                _slot.Initialize();
            }

            _iconModelComponent.InitializeIcons();
        }

        public override void Unload(LoadContext context)
        {
            base.Unload(context);
            _slot = null;
            _iconModelComponent = null;
        }
    }
}
