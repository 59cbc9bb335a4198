/*
 * Base for components that fill parts of the shared MachineEnvironment in ProcessEnvironment; the
 * reported type is GameEnviroment, and OnSlotStarted does nothing unless overridden.
 */
using Plugin.Common.Slot.Components;

namespace Plugin.Common.Slot.EnvironmentComponents
{
    public abstract class EnvironmentComponent : SlotComponent
    {
        public abstract void ProcessEnvironment(MachineEnvironment environment);

        public override ComponentResponsibilityType Type
        {
            get
            {
                return ComponentResponsibilityType.GameEnviroment;
            }
        }

        public virtual void OnSlotStarted()
        {

        }
    }
}
