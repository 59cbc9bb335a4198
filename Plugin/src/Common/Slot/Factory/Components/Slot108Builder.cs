/*
 * Builds the component list for a 6-column, 5-row slot whose wilds are handled by a
 * substitute-wild component. BuildWildActivatorComponent creates the icon id manager and the
 * substitute wild component together. The action plan builder receives that wild component, and
 * BuildAdditionalComponents adds the manager to the list, so both need the wild activator hook to
 * have run first. The total-win animation component is likewise created with the footer and added
 * to the list later. Start-slot animation and five-of-a-kind components are turned off.
 */
using System.Collections.Generic;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.ReferenceAnticipators;
using Plugin.Common.Slot.RespinsSlot;
using Plugin.Common.Slot.Scatter;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot108;
using Plugin.Common.Slot.Slot.Slot87;
using Plugin.Common.Slot.Slot.Slot89;
using Plugin.Common.Slot.Slot.Slot94;
using Plugin.Common.Slot.Footer;
using Plugin.VideoSlot;
using ReelsEngine;
using Slots.Common;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Factory.Components
{
    internal class Slot108Builder : CommonGameStateMachineBuilder
    {
        private Slot108SubstituteWildComponent _substituteWildComponent;
        private Slot108SubstituteIconIdManager _substituteIconIdManager;
        private TotalWinAnimationComponent _totalWinAnimationComponent;

        public override IGraphicsSlotParams GetSlotParameters()
        {
            // Returns a new parameters object on every call, listing nine wild icon descriptors.
            return new DefaultGraphicsSlotParams
            {
                SlotColumns = 6,
                SlotRows = 5,
                WildIcons = new List<IconDescr>() { new IconDescr(0, 1), new IconDescr(14, 1), new IconDescr(15, 1), new IconDescr(16, 1), new IconDescr(17, 1), new IconDescr(18, 1), new IconDescr(19, 1), new IconDescr(20, 1), new IconDescr(21, 1) }
            };
        }

        protected override FooterComponent BuildFooterComponent()
        {
            _totalWinAnimationComponent = new TotalWinAnimationComponent();
            return new Slot108WithoutLinesSkipFooterComponent(_totalWinAnimationComponent) { IsMaxBetMode = true };
        }

        /// <summary>
        /// Empty body, so no start-slot animation component is added.
        /// </summary>
        protected override void BuildStartSlotAnimationComponent()
        {
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new SymbolIconModelComponent());
        }

        /// <summary>
        /// Passes null if BuildWildActivatorComponent has not run yet.
        /// </summary>
        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new Slot108ActionPlanBuilderComponent(_substituteWildComponent));
        }

        /// <summary>
        /// The manager is created first because the wild component takes it in its constructor. It
        /// is kept in a field so BuildAdditionalComponents can add it to the list.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
            _substituteIconIdManager = new Slot108SubstituteIconIdManager();
            _substituteWildComponent = new Slot108SubstituteWildComponent(_substituteIconIdManager);
            _components.Add(_substituteWildComponent);
        }

        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            // Yields nothing, so no five-of-a-kind components are produced.
            yield break;
        }

        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, GameSession gameSession)
        {
            return new StaticLinesBetManager(gameSubTypeId, startGame, gameSession, EventAggregator);
        }

        protected override void BuildIconEnumeratorComponent()
        {
            _components.Add(new GameConfigIconEnumeratorComponent());
        }

        protected override void BuildAdditionalComponents()
        {
            base.BuildAdditionalComponents();
            // Inserted at index 0, ahead of the base components just added.
            _components.Insert(0, new Slot108BurningAnimationComponent());
            _components.Add(new WelcomeSoundComponent());
            // The first list holds the small burning wild, the big burning wild and the scatter.
            // The second puts the small and big exploding wilds in front of those same three.
            _components.Add(new DefaultIconsDrawOrderComponent(new List<int> { Slot108Constants.SMALL_BURNING_WILD_ID, Slot108Constants.BIG_BURNING_WILD_ID, Slot108Constants.SCATTER_ID }, new List<int> { Slot108Constants.SMALL_EXPLODING_WILD_ID, Slot108Constants.BIG_EXPLODING_WILD_ID, Slot108Constants.SMALL_BURNING_WILD_ID, Slot108Constants.BIG_BURNING_WILD_ID, Slot108Constants.SCATTER_ID }));
            _components.Add(new AnticipatorIconActivatorComponent(Slot108Constants.SCATTER_ID));
            _components.Add(new RandomSlotSoundsComponent(false));
            _components.Add(_totalWinAnimationComponent);
            // The manager is added only here, after the wild component that uses it is already in
            // the list.
            _components.Add(_substituteIconIdManager);
        }

        protected override void BuildAnticipatorsActivatorComponent()
        {
            _components.Add(new ReferenceAnticipatorsActivatorComponent());
        }
    }
}
