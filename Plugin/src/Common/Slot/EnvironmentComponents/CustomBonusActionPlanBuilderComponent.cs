/*
 * Installs a CustomBonusActionPlanBuilder as the environment's action plan builder, passing the
 * same nine values as BaseActionPlanBuilderComponent plus the slot params cast to
 * ICustomBonusGraphicsSlotParams. When the params lack that interface, the cast gives null and the
 * builder keeps the base bonus animation.
 */
using Evtero.Scene;
using Plugin.Common.Slot.Slot;

namespace Plugin.Common.Slot.EnvironmentComponents
{
    public class CustomBonusActionPlanBuilderComponent : EnvironmentComponent
    {
        private IGraphicsSlotParams _graphicsSlotParams;

        public override void Load(Slot.LoadContext context)
        {
            _graphicsSlotParams = context.SlotParams;
        }

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            environment.AbstractActionPlanBuilder = new CustomBonusActionPlanBuilder(
                environment.ReelEngine,
                environment.LineModel,
                environment.LineRenderObject,
                environment.AnimationName,
                environment.AnticipatorActivator,
                environment.WildActivator,
                environment.FeatureActivator,
                _graphicsSlotParams.WildIcons,
                _graphicsSlotParams.WildEnumerator,
                _graphicsSlotParams as Slot.ICustomBonusGraphicsSlotParams);
        }
    }
}
