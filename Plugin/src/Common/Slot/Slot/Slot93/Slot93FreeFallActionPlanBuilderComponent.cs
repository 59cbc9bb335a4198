/*
 * Installs the Slot93 free-fall action plan builder into the machine environment. It wires the
 * builder to the environment's reel engine, line and icon renderers, activators and event
 * aggregator, and to the shared feature component.
 */
namespace Plugin.Common.Slot.Slot.Slot93
{
    using ReelsEngine;
    using ReelsEngine.BaseGame;
    using ReelsEngine.BaseGame.Config;

    using Slot.Slot57;

    using Plugin.Common.Slot.EnvironmentComponents;

    internal class Slot93FreeFallActionPlanBuilderComponent : BaseActionPlanBuilderComponent
    {
        private IGameConfig _gameConfig;

        private readonly Slot93FeatureComponent _slot93FeatureComponent;

        public Slot93FreeFallActionPlanBuilderComponent(Slot93FeatureComponent slot93FeatureComponent)
        {
            this._slot93FeatureComponent = slot93FeatureComponent;
        }

        /// <summary>
        /// Must run before ProcessEnvironment, which passes the stored game config on.
        /// </summary>
        public override void Load(LoadContext context)
        {
            base.Load(context);

            this._gameConfig = context.ReelsGame.GameConfig;
        }

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            // The builder casts this engine again to Slot93FreeFallReelsEngine, which
            // Slot93FreeFallReelEngineComponent installs.
            var engine = environment.ReelEngine as FreeFallReelsEngine;

            // Passes 200 as the fall delay and 0 as the reels delay. The wild icons and the wild
            // enumerator come from the base component's graphics parameters.
            environment.AbstractActionPlanBuilder =
                new Slot93FreeFallActionPlanBuilder(
                    engine, 
                    environment.LineModel, 
                    environment.LineRenderObject, 
                    environment.AnimIconRenderObject,
                    environment.AnimationName, 
                    200f, 
                    0f, 
                    environment.AnticipatorActivator, 
                    environment.WildActivator, 
                    environment.FeatureActivator, 
                    this._graphicsSlotParams.WildIcons,
                    this._graphicsSlotParams.WildEnumerator,
                    this._gameConfig,
                    this._slot93FeatureComponent,
                    environment.EventAggregator);
        }
    }
}
