/*
 * Configures a slot game on CommonGameStateMachineBuilder with its own footer, icon model, state
 * machine, auto-spin listener, reel engine and action-plan builder. The feature manager is a
 * BetManager set to its maximum line count and static lines mode. The experience hook does not
 * call the base version. It adds its own list of five components and then calls BuildEventSenders
 * itself, so the event senders come after them. One five-of-a-kind regular spin component is
 * supplied, and the wild activator adds nothing.
 */
namespace Plugin.Common.Slot.Factory.Components
{
    using System.Collections.Generic;
   
    using Plugin.Common.Slot.Components;
    using Plugin.Common.Slot.Footer;
    using Plugin.Common.Slot.Slot;
    using Plugin.Common.Slot.Slot.Slot57;
    using Plugin.Common.Slot.Slot.Slot84;
    using Plugin.Common.Slot.SlotEventSenders;
   
    using Slots.Common.Plugin.Model;

    using VideoSlot;
    using Plugin.VideoSlot;

    internal class Slot84Builder : CommonGameStateMachineBuilder
    {
        /// <summary>
        /// Passed to the action-plan builder together with false.
        /// </summary>
        private const int MAX_RANDOM_VOICES_INDEX = 14;

        protected override FooterComponent BuildFooterComponent()
        {
            return new FreeFallFooterComponent {IsMaxBetMode = true};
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
            // The listener receives the footer built by BuildFooterComponent.
            _components.Add(new FreeFallAutoSpinGameLogicComponentListener(FooterComponent));
        }

        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, Slots.Common.GameSession gameSession)
        {
            // The manager is built with a line step of one and then raised to its maximum line count.
            BetManager manager = new BetManager(gameSubTypeId, startGame, gameSession, EventAggregator, 1);
            manager.SetLinesCount(manager.MaxLinesCount);
            // Static lines mode is set after the line count has been raised.
            manager.SetStaticLinesMode(true);
            return manager;
        }

        protected override void BuildReelEngineComponent()
        {
            _components.Add(new Slot84FreeFallReelEngineComponent());
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new Slot84FreeFallActionPlanBuilderComponent(MAX_RANDOM_VOICES_INDEX, false));
        }

        /// <summary>
        /// Base is skipped, so only these five components and the event senders called below are
        /// added by this hook.
        /// </summary>
        protected override void BuildExperienceAndEvenSendersComponents()
        {
            _components.Add(new SimpleMultiplierComponent());
            _components.Add(new RespinRecoveryPopupComponent());
            _components.Add(new StartGameRequestorComponent());
            _components.Add(new ExperienceComponent());
            _components.Add(new GiftFreeSpinsPopupComponent());
            // Called explicitly at the end, which places the footer and popup event senders after
            // the five components above.
            BuildEventSenders();
        }

        protected override void BuildEventSenders()
        {
            _components.Add(new FreeFallFooterEventSender());
            _components.Add(new PopupEventSenderComponent());
        }

        protected override void BuildIPadComponent(Slots.Common.SlotsGame game)
        {
            // Vector2D is fully qualified here, with offset (-43, 12) and scale 1.08.
            _components.Add(new IPadComponent(new Evtero.Vector2D(-43f, 12f), new Evtero.Vector2D(1.08f, 1.08f)));
        }

        protected override void BuildWildActivatorComponent()
        {
        }

        /// <summary>
        /// Yields exactly one component.
        /// </summary>
        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            yield return new FiveOAKRegularSpinComponent();
        }
    }
}
