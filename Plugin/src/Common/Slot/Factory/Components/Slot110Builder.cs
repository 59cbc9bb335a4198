/*
 * Builds the component list for a slot with a progress panel and a bonus, overriding builder hooks
 * to append game-specific components to the shared _components list. Unlike the neighbouring
 * builders, it keeps no fields, and its hooks need no particular order between them. Extra
 * components are attached in BuildExperienceAndEvenSendersComponents, after the base components of
 * that hook.
 */
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot102;
using Plugin.Common.Slot.Slot.Slot110;
using Plugin.Common.Slot.Slot.Slot110.ProgressPanel;
using Plugin.Common.Slot.Components.ProgressPanel;
using Plugin.Common.Slot.Slot.Slot87;
using Plugin.Common.Slot.Slot.Slot89;
using Plugin.Common.Slot.Slot.Slot94;
using Plugin.Common.Slot.Footer;
using Plugin.VideoSlot;
using Slots.Common.Plugin.Model;
using Slots.Common;
using Plugin.Common.Slot.SlotEventSenders;
using System.Collections.Generic;

namespace Plugin.Common.Slot.Factory.Components
{
    internal class Slot110Builder : CommonGameStateMachineBuilder
    {
        /// <summary>
        /// Empty body, so this hook adds no wild activator component.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new Plugin.Common.Slot.Slot.FooterWithoutLinesComponent { IsMaxBetMode = true };
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new ElvisIconModelComponent());
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new ElvisActionPlanBuilderComponent());
        }

        protected override void BuildIconEnumeratorComponent()
        {
            // The icon enumerator is given a shift-icons reel preparer, the same setup used by the
            // slot 105 builder.
            _components.Add(new GameConfigIconEnumeratorComponent(new ShiftIconsConfigReelsPreparer()));
        }

        /// <summary>
        /// This does not call the base implementation, so these two senders are the only ones this
        /// hook adds.
        /// </summary>
        protected override void BuildEventSenders()
        {
            _components.Add(new FooterEventSenderComponent());
            _components.Add(new NoAdditionalPopupEventSenderComponent());
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new ElvisStartSlotPopupComponent());
        }

        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, GameSession gameSession)
        {
            return new StaticLinesBetManager(gameSubTypeId, startGame, gameSession, EventAggregator);
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            // Base components come first, and the four below are appended after them.
            base.BuildExperienceAndEvenSendersComponents();
            _components.Add(new DefaultIconsDrawOrderComponent());
            _components.Add(new ElvisMaxLinesManagerComponent());
            // The panel component wraps a panel built from a view with animation skipping turned
            // on and a list holding only 13, together with a bonus. The bonus gets id 2 and the
            // panel component gets id 1.
            _components.Add(new ElvisProgressPanelComponent(new ProgressPanel(new ElvisProgressPanelView(EventAggregator).WithSkipAnimation(), new List<int>() {13}), new ElvisProgressBonus(EventAggregator).WithId(2)).WithId(1));
            _components.Add(new RandomSlotSoundsComponent(false));
        }
    }
}
