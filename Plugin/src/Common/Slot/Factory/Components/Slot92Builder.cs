/*
 * Builds the component set for slot 92 and moves several steps out of their usual hooks into
 * BuildExperienceAndEvenSendersComponents. The wild activator, extra win and action plan builder
 * hooks are left empty. That method instead adds the wild components and the action plan builder,
 * and calls base.BuildExtraWinComponents at a chosen point. It also creates the alternative
 * free-spins sound component and stores it in a field that BuildBonusGameComponent reads, so the
 * two share one instance only if the experience method runs first.
 */
using System.Collections.Generic;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.LongIcons;
using Plugin.Common.Slot.Scatter;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot92;
using Plugin.Common.Slot.Slot.Slot92.Wilds;
using Plugin.Common.Slot.SlotEventSenders;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Factory.Components
{
    internal class Slot92Builder : CommonGameStateMachineBuilder
    {
        /// <summary>
        /// This field is null until BuildExperienceAndEvenSendersComponents assigns it.
        /// </summary>
        private AlternativeFreeSpinsBgSoundComponent _altFreeSpinsBgSoundComponent;
        protected override void BuildWildActivatorComponent()
        {
        }

        /// <summary>
        /// Left empty so extra win components are not added at the base position. They are added
        /// later through base.BuildExtraWinComponents inside
        /// BuildExperienceAndEvenSendersComponents.
        /// </summary>
        protected override void BuildExtraWinComponents()
        {
        }

        /// <summary>
        /// Left empty because the action plan builder is added in
        /// BuildExperienceAndEvenSendersComponents, where the ordinary wilds component it takes is
        /// created.
        /// </summary>
        protected override void BuildActionPlanBuilderComponent()
        {
        }

        public override void BuildIconModelComponent()
        {
            // One LongIconModelComponent instance is both added to the list and passed to
            // ResourceSlotComponent, so both refer to the same model.
            var longIconModelComponent = new LongIconModelComponent();
            _components.Add(longIconModelComponent);
            _components.Add(new ResourceSlotComponent(longIconModelComponent));
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new BeerFestGraphicsSlotParams();
        }

        protected override void BuildBonusGameComponent()
        {
            // Receives whatever _altFreeSpinsBgSoundComponent holds at this moment, which is null
            // unless BuildExperienceAndEvenSendersComponents has already run.
            _components.Add(new AdvancedStateMachineStartBonusComponent(_altFreeSpinsBgSoundComponent));
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            base.BuildExperienceAndEvenSendersComponents();
            _components.Add(new WelcomeSoundComponent());
            _components.Add(new BeerFestIconsDrawOrderComponent(new List<int> { 0, 1 }, new List<int> { 2 }));
            _altFreeSpinsBgSoundComponent = new AlternativeFreeSpinsBgSoundComponent("sound", "stop_sound", "reels_free_spin_0");
            _components.Add(_altFreeSpinsBgSoundComponent);
            _components.Add(new BeerFestScatterGameSelectorComponent());
            _components.Add(new BeerFestRandomWildsComponent());
            _components.Add(new BeerFestCloningWildsComponent());
            _components.Add(new BeerFestStickyWildsComponent());
            // Kept in a local so the same instance is both added to the list and passed to the
            // action plan builder two lines down.
            var ordinaryWildsPlanBuilderComponent  = new BeerFestOrdinaryWildsComponent();
            _components.Add(ordinaryWildsPlanBuilderComponent);
            _components.Add(new BeerFestActionPlanBuilderComponent(ordinaryWildsPlanBuilderComponent));
            // Calls the base implementation directly, because this class's own
            // BuildExtraWinComponents override is empty. As a result, the extra win components go
            // after the action plan builder and before RandomSlotSoundsComponent.
            base.BuildExtraWinComponents();
            _components.Add(new RandomSlotSoundsComponent());
        }

        protected override void BuildEventSenders()
        {
            _components.Add(new FooterEventSenderComponent());
            _components.Add(new BeerFestPopupEventSenderComponent());
        }

        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            yield return new FiveOAKRegularSpinComponent();
        }
    }
}
