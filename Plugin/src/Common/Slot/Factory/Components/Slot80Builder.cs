/*
 * Configures one slot game by overriding the hooks of CommonGameStateMachineBuilder. Each hook
 * either returns a game-specific object (footer, slot parameters) or adds a component to the
 * shared _components list. The wild activator hook is left empty, so it adds nothing. The
 * experience hook places several feature components directly after the footer component in the
 * list, appends the rest at the end, and only then runs the base version.
 */
namespace Plugin.Common.Slot.Factory.Components
{
    using Plugin.Common.Slot.EnvironmentComponents;
    using Plugin.Common.Slot.Footer;
    using Plugin.Common.Slot.SlotEventSenders;
    using Components;
    using Plugin.Common.Slot.Components;
    using Plugin.Common.Slot.Slot.Slot80;
    using Slot;

    internal class Slot80Builder : CommonGameStateMachineBuilder
    {
        protected override FooterComponent BuildFooterComponent()
        {
            // The footer gets the constructor argument 10 and max bet mode on. It is returned to
            // the base builder rather than added to _components here.
            return new WildMonkeysFooterComponent(10) {IsMaxBetMode = true};
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new WildMonkeysSlotParams();
        }

        protected override void BuildWildActivatorComponent()
        {
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new BaseActionPlanBuilderComponent<WildMonkeysActionPlanBuilder>());
        }

        protected override void BuildReelEngineComponent()
        {
            _components.Add(new WildMonkeysReelEngineComponent());
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new WildMonkeysIconModelComponent());
        }

        protected override void BuildEventSenders()
        {
            _components.Add(new WildMonkeysFooterEventSenderComponent());
            _components.Add(new PopupEventSenderComponent());
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new StartSlotStateMachineAnimationComponent("sound", false));
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            // Created up front because the same instance is handed to the silly-monkey spins
            // animation and is appended to the list at the end of this method.
            WildMonkeysFreeSpinsBgSoundComponent freeSpinsBgSound = new WildMonkeysFreeSpinsBgSoundComponent();
            // FindIndex matches the exact type only, since GetType equality excludes subclasses.
            // Adding one gives the slot just after the footer, so with the footer at index 3 the
            // five inserts land at 4 to 8. With no match, FindIndex gives -1, windex becomes 0 and
            // the inserts go to the front.
            int windex = _components.FindIndex(c => c.GetType() == typeof(WildMonkeysFooterComponent)) + 1;
            // The post-increment on each Insert keeps the inserted components in the order
            // written.
            _components.Insert(windex++, new WildMonkeysFeaturesComponent());
            _components.Insert(windex++, new WildMonkeysSillyMonkeySpinsAnimationComponent(FooterComponent, freeSpinsBgSound));
            _components.Insert(windex++, new WildMonkeysSurpriseCorillaWildsAnimationComponent(FooterComponent));
            _components.Insert(windex++, new WildMonkeysMonkeyMultipliersAnimationComponent(FooterComponent));
            _components.Insert(windex++, new RandomMultiplierPromoComponent());
            _components.Add(new WildMonkeysIconComparerComponent());
            _components.Add(new WildMonkeysScatterGameSelectorComponent());
            var slotParameters = GetSlotParameters();
            // Columns and wild icons come from a fresh WildMonkeysSlotParams, with 1 as the last
            // argument.
            _components.Add(new WildMonkeysBananaPeelSpinsAnimationComponent(FooterComponent, slotParameters.SlotColumns, slotParameters.WildIcons, 1));
            _components.Add(freeSpinsBgSound);

            // Base runs last, so whatever it adds lands after everything above.
            base.BuildExperienceAndEvenSendersComponents();
        }
    }
}
