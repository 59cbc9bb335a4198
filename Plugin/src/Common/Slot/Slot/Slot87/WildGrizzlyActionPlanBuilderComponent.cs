/*
 * Replaces the action plan builder set up by the big video base component with a
 * BigVideoActionPlanBuilder for this slot. The new builder also gets a
 * WildGrizzlyBigVideoActivator and a detector for super stacks made of wild icons.
 */
using Plugin.Common.Slot.Common.SuperStack;
using Plugin.Common.Slot.Slot.Slot87;
using System.Linq;

namespace Plugin.Common.Slot.Slot.Slot87
{
    class WildGrizzlyActionPlanBuilderComponent : BigVideoActionPlanBuilderComponent
    {
        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            // The base call runs first, and any builder it assigns is overwritten at the end of
            // this method.
            base.ProcessEnvironment(environment);
            var bigVideoActivator = new WildGrizzlyBigVideoActivator(environment.ReelEngine, _context, _bigVideoHolder);
            // The detector gets the grid as columns by rows and only the icon indexes of the wild
            // descriptors, for example 2 and 12 under WildGrizzlySlotParams.
            var superStackDetector = new ResponseSuperStackDetector(
                new Evtero.Size(_graphicsSlotParams.SlotColumns, _graphicsSlotParams.SlotRows),
                _graphicsSlotParams.WildIcons.Select(i => i.IconIndex).ToList());

            environment.AbstractActionPlanBuilder = new BigVideoActionPlanBuilder(
                environment.ReelEngine,
                environment.LineModel,
                environment.LineRenderObject,
                environment.AnimationName,
                environment.AnticipatorActivator,
                environment.WildActivator,
                environment.FeatureActivator,
                _graphicsSlotParams.WildIcons,
                _graphicsSlotParams.WildEnumerator,
                environment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<ReelsEngine.BaseGame.ReelNetAPI.SpinResponse>>(),
                environment.IconModel,
                bigVideoActivator,
                superStackDetector);
        }
    }
}
