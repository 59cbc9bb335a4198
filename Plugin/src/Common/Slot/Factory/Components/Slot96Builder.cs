/*
 * Sets up slot 96 as a multiplier game. The feature manager is a MultiplierManager, the game logic
 * is a MultiplierStateMachineComponent, and the footer is a MultiplierCoinsFooterComponent.
 * BuildFeaturesComponent returns an empty list, so it supplies no five-of-a-kind feature
 * components. Extras such as the no-win-lines tooltip, sound components and the extra win
 * component are appended after the base experience components.
 */
using System.Collections.Generic;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.NoWinLineTooltips;
using Plugin.Common.Slot.ReferenceAnticipators;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot96;
using Plugin.Common.Slot.SlotEventSenders;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slots.Common.Plugin.Model;
using StartGameResponse = Slots.Common.Plugin.Model.StartGameResponse;
using Plugin.VideoSlot;
using GameFeatureManager = Plugin.VideoSlot.GameFeatureManager;

namespace Plugin.Common.Slot.Factory.Components
{
    internal class Slot96Builder : CommonGameStateMachineBuilder
    {
        protected override void BuildWildActivatorComponent()
        {
            
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new SweetDoublesSlotParams();
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new MultiplierCoinsFooterComponent();
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new SweetDoublesActionPlanBuilderCompoent());
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new SweetDoublesIconModelComponent());
        }

        /// <summary>
        /// The session type is written with its full Slots.Common name. The manager receives the
        /// event aggregator along with the start game data.
        /// </summary>
        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, Slots.Common.GameSession gameSession)
        {
            return new MultiplierManager(gameSubTypeId, startGame, gameSession, EventAggregator);
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            base.BuildExperienceAndEvenSendersComponents();
            _components.Add(new DefaultIconsDrawOrderComponent());
            // Same sound names as slot 94, with reels_spin_0 as the third argument.
            _components.Add(new AlternativeFreeSpinsBgSoundComponent("sound", "stop_sound", "reels_spin_0"));
            _components.Add(new AdditionalFreeSpinsBgComponent());
            _components.Add(new NoWinLinesTooltipComponent());
            _components.Add(new WelcomeSoundComponent());
            _components.Add(new RandomSlotSoundsComponent(true));
            _components.Add(new SweetDoublesExtraWinComponent());
        }

        /// <summary>
        /// Uses the state-machine variant of the start slot animation.
        /// </summary>
        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new StartSlotStateMachineAnimationComponent());
        }

        protected override void BuildAnticipatorsActivatorComponent()
        {
            _components.Add(new ReferenceAnticipatorsActivatorComponent());
        }

        /// <summary>
        /// Returns a new empty list on each call rather than an iterator, so callers that enumerate
        /// it get no components.
        /// </summary>
        public override IEnumerable<FiveOAKFeatureComponent> BuildFeaturesComponent()
        {
            return new List<FiveOAKFeatureComponent>();
        }

        /// <summary>
        /// Replaces the base game logic with MultiplierStateMachineComponent.
        /// </summary>
        protected override void BuildGameLogicComponent()
        {
            _components.Add(new MultiplierStateMachineComponent());
        }

        protected override void BuildEventSenders()
        {
            _components.Add(new FooterEventSenderComponent());
            _components.Add(new NoAdditionalPopupEventSenderComponent());
        }
    }
}
