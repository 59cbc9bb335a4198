/*
 * Configures a slot game on CommonGameStateMachineBuilder with its own footer, slot parameters,
 * icon model, event senders and a StaticLinesBetManager. The experience hook runs the base first,
 * appends a scatter selector, a free-spins background, a draw-order rule for the grill icons and a
 * welcome sound. It then inserts the man-animation component just before the first runner
 * component in the list.
 */
namespace Plugin.Common.Slot.Factory.Components
{
    using Plugin.Common.Slot.Components;
    using Plugin.Common.Slot.Footer;
    using Plugin.Common.Slot.Slot;
    using Plugin.Common.Slot.Slot.Slot85;
    using Plugin.Common.Slot.SlotEventSenders;
    using VideoSlot;
    using Plugin.VideoSlot;

    internal class Slot85Builder : CommonGameStateMachineBuilder
    {
        protected override FooterComponent BuildFooterComponent()
        {
            return new KingOfGrillFooterComponent{IsMaxBetMode = true};
        }

        protected override void BuildWildActivatorComponent()
        {
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new KingOfGrillSlotParams();
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            // Base first, so the runner component searched for below can come from it.
            base.BuildExperienceAndEvenSendersComponents();
            _components.Add(new KingOfGrillScatterGameSelectorComponent());
            _components.Add(new AdditionalFreeSpinsBgComponent());
            _components.Add(new DefaultIconsDrawOrderComponent(new System.Collections.Generic.List<int>
            {
                KingOfGrillConstants.GRILL_ICON_INDEX,
                KingOfGrillConstants.GRILL_MASTER_ANIMATION_INDEX
            },null));

            _components.Add(new WelcomeSoundComponent());
            // FindIndex returns the first component implementing IRunnerComponent. If none is
            // present it returns -1, and Insert then throws ArgumentOutOfRangeException.
            int index = _components.FindIndex(x => x is IRunnerComponent);
            // Inserting at that index places the animation immediately ahead of the runner.
            _components.Insert(index, new KingOfGrillManAnimationComponent(FooterComponent));
        }

        protected override void BuildEventSenders()
        {
            _components.Add(new KingOfGrillFooterEventSenderComponent());
            _components.Add(new PopupEventSenderComponent());
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new KingOfGrillIconModelComponent());
        }

        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, Slots.Common.Plugin.Model.StartGameResponse startGame, Slots.Common.GameSession gameSession)
        {
            return new StaticLinesBetManager(gameSubTypeId, startGame, gameSession, EventAggregator);
        }
    }
}
