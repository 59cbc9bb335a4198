/*
 * Builds a free-fall variant of the state machine for slot 93, swapping in free-fall versions of
 * the game logic, listener, reel engine, footer and action plan builder. The feature manager is a
 * BetManager set to its maximum line count with static lines mode on.
 * BuildExperienceAndEvenSendersComponents does not call the base implementation; it adds its own
 * components and calls BuildEventSenders itself. It also creates the feature component that
 * BuildActionPlanBuilderComponent passes on, so that hook gets a non-null value only if it runs
 * afterwards.
 */
using System.Collections.Generic;
using Evtero;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.Scatter;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot57;
using Plugin.Common.Slot.Slot.Slot66;
using Plugin.Common.Slot.Slot.Slot93;
using Plugin.Common.Slot.SlotEventSenders;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slots.Common.Plugin.Model;
using StartGameResponse = Slots.Common.Plugin.Model.StartGameResponse;
using Plugin.VideoSlot;

namespace Plugin.Common.Slot.Factory.Components
{
    internal class Slot93Builder : CommonGameStateMachineBuilder
    {
        /// <summary>
        /// This field is null until BuildExperienceAndEvenSendersComponents assigns it inside its
        /// Add call.
        /// </summary>
        private Slot93FeatureComponent _slot93FeatureComponent;

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new Slot93SlotParams();
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new Slot93FreeFallFooterComponent
            {
                IsMaxBetMode = true
            };
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new Slot93IconModelComponent());
        }

        protected override void BuildGameLogicComponent()
        {
            _components.Add(new FreeFallGameStateMachineComponent());
        }

        protected override void BuildGameLogicComponentListener()
        {
            // Passes the builder's FooterComponent property rather than calling
            // BuildFooterComponent, so the listener gets whatever footer the builder already
            // holds.
            _components.Add(new FreeFallAutoSpinGameLogicComponentListener(FooterComponent));
        }
        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame,
            GameSession gameSession)
        {
            var betManager = new BetManager(gameSubTypeId, startGame, gameSession, EventAggregator);
            // The line count is set to MaxLinesCount before static lines mode is turned on, so the
            // manager starts at its maximum number of lines.
            betManager.SetLinesCount(betManager.MaxLinesCount);
            betManager.SetStaticLinesMode(true);
            return betManager;
        }

        protected override void BuildReelEngineComponent()
        {
            _components.Add(new Slot93FreeFallReelEngineComponent());
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            // Receives the field's value at call time, which is null unless
            // BuildExperienceAndEvenSendersComponents has already run.
            _components.Add(new Slot93FreeFallActionPlanBuilderComponent(_slot93FeatureComponent));
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            // A single list holding icon 1 is passed as both arguments, so the two parameters
            // share the same list instance.
            var icons = new List<int> {1};
                _components.Add(new DefaultIconsDrawOrderComponent(icons, icons));
            _components.Add(new Slot93ScatterGameSelectorComponent());
            _components.Add(new Slot93RespinRecoveryPopupComponent());
            _components.Add(new Slot93StartGameRequestorComponent());
            _components.Add(new ExperienceComponent());
            _components.Add(new GiftFreeSpinsPopupComponent());
            // The assignment inside the call stores the new instance in the field and adds it in
            // one step, so the list and the field refer to the same component.
            _components.Add(_slot93FeatureComponent = new Slot93FeatureComponent());
            // Called explicitly because this override skips
            // base.BuildExperienceAndEvenSendersComponents.
            BuildEventSenders();
        }

        protected override void BuildEventSenders()
        {
            _components.Add(new FreeFallFooterEventSender());
            _components.Add(new PopupEventSenderComponent());
        }

        public override ProviderFactory BuildResponseProviderFactory()
        {
            return new Slot93ResponseProviderFactory();
        }

        protected override void BuildIPadComponent(SlotsGame game)
        {
            // Position and scale are fixed values passed as two Vector2D arguments.
            _components.Add(new IPadComponent(new Vector2D(-43f, 12f), new Vector2D(1.08f, 1.08f)));
        }

        protected override void BuildWildActivatorComponent()
        {
        }

        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            yield return new FiveOAKRegularSpinComponent();
        }
    }
}
