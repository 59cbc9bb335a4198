/*
 * Installs a Slot86ActionPlanBuilder as the environment's action plan builder, feeding it the reel
 * engine, line and animation pieces, the activators, the wild settings from the graphics slot
 * params and the game scene captured at load.
 */
using ReelsEngine.BaseGame;
using Slots.Common.Plugin.Model;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine;
using Slots.Common;
using XLog;
using Evtero.Actions;
using Plugin.Common.Slot.EnvironmentComponents;

namespace Plugin.Common.Slot.Slot.Slot86
{
    class Slot86ActionPlanBuilderComponent : BaseActionPlanBuilderComponent
    {
        private GraphicsSlotGame<BaseReelsGame> _currentSlot;

        public override void Load(LoadContext context)
        {
            base.Load(context);
            // The as-cast yields null when the scene is not a GraphicsSlotGame<BaseReelsGame>, and
            // that null is what ProcessEnvironment then hands to the builder.
            _currentSlot = context.GameScene as GraphicsSlotGame<BaseReelsGame>;
        }

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            environment.AbstractActionPlanBuilder = new Slot86ActionPlanBuilder(
                environment.ReelEngine,
                environment.LineModel,
                environment.LineRenderObject,
                environment.AnimationName,
                environment.AnticipatorActivator,
                environment.WildActivator,
                environment.FeatureActivator,
                _graphicsSlotParams.WildIcons,
                _graphicsSlotParams.WildEnumerator,
                _currentSlot
            );
        }
    }
}
