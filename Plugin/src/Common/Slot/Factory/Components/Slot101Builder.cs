/*
 * Sets up a slot game in which two builder fields carry state from one hook to another.
 * BuildFooterComponent creates the total-win animation component and hands it to the footer, and
 * GetSlotParameters creates the parameter object. BuildExperienceAndEvenSendersComponents later
 * reads both fields: it adds that same total-win component to _components and derives the draw
 * order from the parameters' super symbols. Both of those methods therefore have to run before it.
 * The remaining hooks append game-specific wild, jackpot, anticipation and sound components.
 */
using System.Collections.Generic;
using System.Linq;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.ReferenceAnticipators;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot101;
using Plugin.Common.Slot.Slot.Slot101.Footer;
using Plugin.Common.Slot.Slot.Slot101.Jackpot;
using Plugin.Common.Slot.Slot.Slot101.MysteryWilds;
using Plugin.Common.Slot.Slot.Slot102;
using Plugin.Common.Slot.Slot.Slot77;
using Plugin.Common.Slot.SlotEventSenders;
using Plugin.VideoSlot;
using ReelsEngine;
using Slots.Common;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Factory.Components
{
    internal class Slot101Builder : CommonGameStateMachineBuilder
    {
        /// <summary>
        /// Set only by GetSlotParameters, and null until that method runs.
        /// </summary>
        private MobyDickSlotParams _parameters;
        /// <summary>
        /// Created in BuildFooterComponent, and the same instance goes both into the footer and
        /// into _components, so the two share it.
        /// </summary>
        private TotalWinAnimationComponent _totalWinAnimationComponent;

        protected override void BuildWildActivatorComponent()
        {
            _components.Add(new MobyDickWildActivatorComponent());
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            // Each call creates a new parameter object and overwrites the field. Components built
            // before a later call keep the earlier instance.
            return _parameters = new MobyDickSlotParams();
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new SymbolIconModelComponent());
        }

        protected override void BuildIconEnumeratorComponent()
        {
            _components.Add(new GameConfigIconEnumeratorComponent());
        }


        protected override void BuildExperienceAndEvenSendersComponents()
        {
            base.BuildExperienceAndEvenSendersComponents();

            _components.Add(new AlternativeFreeSpinsBgSoundComponent("sound","stop_sound",new []{"fs_bg_sound"}));
            _components.Add(new CustomAnticipatorsReelSoundModelComponent());
            // The draw order is the ComplexIndex of each super symbol, followed by the fixed ids
            // 13, 14, 16, 18, 17 and 15. If _parameters is still null at this point, this line
            // throws.
            _components.Add(new UpperOrderedIconsDrawOrderComponent(_parameters.SuperSymbols.Select(x => x.ComplexIndex).Concat(new List<int>{13, 14, 16, 18, 17, 15}).ToList()));
            _components.Add(new MobyDickFreeSpinsBgComponent());

            _components.Add(new CrabWildsComponent());
            _components.Add(new WhaleWildsComponent());
            _components.Add(new MobyDickDoubloonsComponent());
            _components.Add(new MobyDickJackpotPanelComponent());
            _components.Add(new RandomSlotSoundsComponent(false));
            // Receives the _parameters instance from the most recent GetSlotParameters call.
            _components.Add(new MobyDickStackedWildActivatorComponent(_parameters, new MobyDickStackedWildActivator()));
            // Adds the instance that BuildFooterComponent created. If the footer has not been
            // built yet, the field is null and null is added.
            _components.Add(_totalWinAnimationComponent);
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new BaseActionPlanBuilderComponent<MobyDickActionPlanBuilder>());
        }

        protected override void BuildGameLogicComponentListener()
        {
            _components.Add(new MobyDickAutoSpinsListener(FooterComponent));
        }

        protected override void BuildEventSenders()
        {
            _components.Add(new MobyDickFooterEventSenderCopmonent());
            _components.Add(new PopupEventSenderComponent());
        }

        protected override void BuildAnticipatorsActivatorComponent()
        {
            // Keeps whatever the base adds and appends the extra anticipation activator after it.
            base.BuildAnticipatorsActivatorComponent();
            _components.Add(new MobyDickAnticipationActivatorComponent());
        }

        protected override Plugin.Common.Slot.Footer.FooterComponent BuildFooterComponent()
        {
            _totalWinAnimationComponent = new TotalWinAnimationComponent();
            return new FooterWithTotalWinComponent(_totalWinAnimationComponent) { IsMaxBetMode = true };
        }

        public override Plugin.VideoSlot.GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, GameSession gameSession)
        {
            return new StaticLinesBetManager(gameSubTypeId, startGame, gameSession, EventAggregator);
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new StartSlotPopupComponent("default", "slot/popups/start-slot/scene.object"));
        }

        protected override void BuildMegaBigWinComponents()
        {
            _components.Add(new CustomExtraWinComponent("slot/popups/bigwin/scene.object", "show",
                "slot/popups/megawin/scene.object", "show", 0.5f));
        }

        public override IEnumerable<FiveOAKFeatureComponent> BuildFeaturesComponent()
        {
            // Returns an empty list, so this builder supplies no five-of-a-kind feature components
            // through this method.
            return new List<FiveOAKFeatureComponent>();
        }

        protected override void BuildSpinSoundModelsComponent()
        {
            _components.Add(new NReelSpinSoundComponent(5));
        }
    }
}
