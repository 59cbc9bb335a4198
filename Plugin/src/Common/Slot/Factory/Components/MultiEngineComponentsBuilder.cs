/*
 * Assembles the component set for the multi-engine slot variant. It overrides the shared builder's
 * hooks so that each one adds a multi-engine implementation to the shared _components collection
 * in place of the default one. BuildComponents runs the base assembly first, then appends the
 * regular spin, bonus spin, scatter and free-spins animation components, so these four sit after
 * everything the base put in. Each hook appends one new object and keeps no state of its own.
 */
using Plugin.Common.Slot.Slot;
using Slots.Common;

namespace Plugin.Common.Slot.Factory.Components
{
    internal class MultiEngineComponentsBuilder : CommonGameStateMachineBuilder
    {
        public override void BuildComponents(SlotsGame game)
        {
            // The base pass runs first, so the four animation components are appended after
            // whatever it added. The order of the four calls below fixes their order in the
            // collection.
            base.BuildComponents(game);
            BuildRegularSpinAnimationComponent();
            BuildBonusSpinAnimationComponent();
            BuildScatterAnimationComponent();
            BuildFreeSpinsAnimationComponent();
        }

        protected override void BuildAnimRenderObjectComponent()
        {
            _components.Add(new Plugin.Common.Slot.MultiEngine.MultiEngineAnimIconRenderObjectComponent());
        }

        protected override void BuildIconRenderObjectComponent()
        {
            _components.Add(new Plugin.Common.Slot.MultiEngine.MultiEngineIconRenderObjectComponent());
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new Plugin.Common.Slot.MultiEngine.MultiEngineIconModelComponent());
        }

        protected override void BuildReelEngineComponent()
        {
            _components.Add(new Plugin.Common.Slot.MultiEngine.MultiEngineReelEngineComponent());
        }

        protected override void BuildIconEnumeratorComponent()
        {
            _components.Add(new Plugin.Common.Slot.MultiEngine.MultiEngineIconEnumeratorComponent());
        }

        protected override void BuildGameLogicComponent()
        {
            _components.Add(new Plugin.Common.Slot.MultiEngine.MultiEngineGameStateMachineComponent());
        }

        protected override void BuildLineRendererComponent()
        {
            _components.Add(new Plugin.Common.Slot.MultiEngine.MultiEngineLineRendererComponent());
        }

        protected override void BuildAnticipatorsActivatorComponent()
        {
            _components.Add(new Plugin.Common.Slot.MultiEngine.MultiEngineAnticipatorActivatorComponent());
        }

        protected override void BuildSpinSoundModelsComponent()
        {
            _components.Add(new Plugin.Common.Slot.MultiEngine.MultiEngineSoundModelsComponent());
        }

        /// <summary>
        /// This hook and BuildIconModelComponent are public, so code outside the builder can call
        /// them, and each call appends one more instance.
        /// </summary>
        public override void BuildReelsTouchAreaComponent()
        {
            _components.Add(new MultiEngineReelsTouchAreaComponent());
        }

        protected override void BuildGameLogicComponentListener()
        {
            // The listener is built with FooterComponent from the base builder, so that property
            // has to be set before this hook runs.
            _components.Add(new AutoSpinAnimationComponent(FooterComponent));
        }

        /// <summary>
        /// This and the other three animation hooks are virtual, so a derived builder can replace
        /// any one of them without re-implementing BuildComponents.
        /// </summary>
        protected virtual void BuildRegularSpinAnimationComponent()
        {
            _components.Add(new Plugin.Common.Slot.MultiEngine.Actions.MultiEngineRegularSpinAnimationComponent());
        }

        protected virtual void BuildBonusSpinAnimationComponent()
        {
            _components.Add(new Plugin.Common.Slot.MultiEngine.Actions.MultiEngineBonusSpinAnimationComponent());
        }

        protected virtual void BuildScatterAnimationComponent()
        {
            _components.Add(new Plugin.Common.Slot.MultiEngine.Actions.MultiEngineScatterAnimationComponent());
        }

        protected virtual void BuildFreeSpinsAnimationComponent()
        {
            _components.Add(new Plugin.Common.Slot.MultiEngine.Actions.MultiEngineFreeSpinsAnimationComponent());
        }
    }
}
