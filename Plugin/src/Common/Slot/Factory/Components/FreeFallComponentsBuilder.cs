using Plugin.Common.Slot.CentringSlotComponent;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot57;
using Plugin.Common.Slot.SlotEventSenders;

namespace Plugin.Common.Slot.Factory.Components
{
    /// <summary>
    /// Builds the free fall machines (game 57 and those built on it): icons fall in instead of
    /// spinning, and a win may be followed by re-spins that the state machine runs.
    /// </summary>
    public class FreeFallComponentsBuilder : CommonGameStateMachineBuilder
    {
        protected override FooterComponent BuildFooterComponent()
        {
            return new FreeFallFooterComponent { IsMaxBetMode = true };
        }

        protected override void BuildReelEngineComponent()
        {
            _components.Add(new FreeFallReelEngineComponent());
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new FreeFallIconModelComponent());
        }

        protected override void BuildGameLogicComponent()
        {
            _components.Add(new FreeFallGameStateMachineComponent());
        }

        protected override void BuildGameLogicComponentListener()
        {
            _components.Add(new FreeFallAutoSpinGameLogicComponentListener(FooterComponent));
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new FreeFallActionPlanBuilderComponent());
        }

        /// <summary>
        /// The re-spin recovery popup comes first, so a re-spin left open is shown before the rest.
        /// </summary>
        protected override void BuildExperienceAndEvenSendersComponents()
        {
            _components.Add(new RespinRecoveryPopupComponent());
            base.BuildExperienceAndEvenSendersComponents();
        }

        protected override void BuildEventSenders()
        {
            _components.Add(new FreeFallFooterEventSender());
            _components.Add(new PopupEventSenderComponent());
        }

        /// <summary>
        /// Free fall machines have no wild activator.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
        }

        protected virtual void BuildSimpleMultiplierComponent()
        {
            _components.Add(new SimpleMultiplierComponent());
        }

        protected override void BuildCentringSlotComponent()
        {
            _components.Add(new CcSlotCentringComponent());
        }

        protected override void BuildAdditionalComponents()
        {
            base.BuildAdditionalComponents();
            BuildSimpleMultiplierComponent();
        }
    }
}
