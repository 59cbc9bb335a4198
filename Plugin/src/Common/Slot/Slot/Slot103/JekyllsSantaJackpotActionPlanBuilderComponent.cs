/*
 * Installs an action plan builder that combines the environment's reel engine, line model,
 * activators and the slot's wild settings with a jackpot line animator. That animator is built
 * from the same reel engine, line model, animation name and line render object.
 */
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Slot.Slot77;
using ReelsEngine.BaseGame;

namespace Plugin.Common.Slot.Slot.Slot103
{
    internal class JekyllsSantaJackpotActionPlanBuilderComponent : BaseActionPlanBuilderComponent
    {
        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            AbstractActionPlanBuilder builder = CreateActionPlanBuilder(environment);
            environment.AbstractActionPlanBuilder = builder;
        }

        private AbstractActionPlanBuilder CreateActionPlanBuilder(GameEnvironment environment)
        {
            var jackpotAnimator = new JekyllsJackpotFastCashLineAnimator(environment.ReelEngine, environment.LineModel, environment.AnimationName, environment.LineRenderObject);
            // The as cast passes null when the graphics parameters do not implement
            // ICustomBonusGraphicsSlotParams.
            return new JekyllsSantaJackpotActionPlanBuilder(
                environment.ReelEngine,
                environment.LineModel,
                environment.LineRenderObject,
                environment.AnimationName,
                environment.AnticipatorActivator,
                environment.WildActivator,
                environment.FeatureActivator,
                _graphicsSlotParams.WildIcons,
                _graphicsSlotParams.WildEnumerator,
                _graphicsSlotParams as ICustomBonusGraphicsSlotParams,
                jackpotAnimator);
        }
    }
}
