/*
 * Builds the action-plan builder for the game and stores it on the environment. A fast-cash line
 * animator is created from the reel engine, line model, animation name and line render object. It
 * is then passed, together with the activators and wild settings, to
 * JekyllsJackpotActionPlanBuilder.
 */
using Plugin.Common.Slot.Common.Infra;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine.ReelsSceneObjects;

#region Using Directives

using ReelsEngine.BaseGame;
using ReelsEngine;

#endregion

namespace Plugin.Common.Slot.Slot.Slot77
{
    internal class JekyllsJackpotActionPlanBuilderComponent : BaseActionPlanBuilderComponent
    {
        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            AbstractActionPlanBuilder planBuilder = CreateActionPlanBuilder(environment);
            environment.AbstractActionPlanBuilder = planBuilder;
        }

        private AbstractActionPlanBuilder CreateActionPlanBuilder(GameEnvironment environment)
        {
            var fastCashLineAnimator = new JekyllsJackpotFastCashLineAnimator(environment.ReelEngine, 
                environment.LineModel, environment.AnimationName,
                environment.LineRenderObject);
            // The slot params are passed with as, so the builder receives null when they do not
            // implement ICustomBonusGraphicsSlotParams.
            return new JekyllsJackpotActionPlanBuilder(environment.ReelEngine, environment.LineModel, environment.LineRenderObject, environment.AnimationName,
                                             environment.AnticipatorActivator, environment.WildActivator,
                                             environment.FeatureActivator, _graphicsSlotParams.WildIcons, _graphicsSlotParams.WildEnumerator, 
                                             _graphicsSlotParams as ICustomBonusGraphicsSlotParams,fastCashLineAnimator);
        }
    }
}
