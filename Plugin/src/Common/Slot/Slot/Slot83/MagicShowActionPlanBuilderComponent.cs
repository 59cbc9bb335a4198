/*
 * Installs a MagicShowActionPlanBuilder as the environment's action plan builder. The builder gets
 * the environment's reel engine, line, animation and activator objects, the wild icons and wild
 * enumerator from the graphics slot params, the cloning component given at construction, and the
 * reels game captured in Load.
 */
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine.BaseGame;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot83
{

    internal class MagicShowActionPlanBuilderComponent : BaseActionPlanBuilderComponent
    {
        private readonly MagicShowIconsCloningComponent _iconsCloningComponent;
        /// <summary>
        /// Assigned only in Load. If ProcessEnvironment runs before Load, the builder is created
        /// with a null game.
        /// </summary>
        private BaseReelsGame _reelsGame;

        public MagicShowActionPlanBuilderComponent(MagicShowIconsCloningComponent iconsCloningComponent)
        {
            _iconsCloningComponent = iconsCloningComponent;
        }

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            var actionPlanBuilder = CreateActionPlanBuilder(environment);
            environment.AbstractActionPlanBuilder = actionPlanBuilder;
        }

        private AbstractActionPlanBuilder CreateActionPlanBuilder(GameEnvironment environment)
        {
            return new MagicShowActionPlanBuilder(environment.ReelEngine, environment.LineModel, environment.LineRenderObject,
                environment.AnimationName, environment.AnticipatorActivator, environment.WildActivator, environment.FeatureActivator, _graphicsSlotParams.WildIcons,
                _graphicsSlotParams.WildEnumerator, _iconsCloningComponent, environment, _reelsGame);
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _reelsGame = context.ReelsGame;
        }
    }
}
