/*
 * Configures a slot game on CommonGameStateMachineBuilder with its own footer, icon enumerator,
 * icon model, action-plan builder, iPad layout and a StaticLinesBetManager. GetSlotParameters both
 * returns the parameters and stores them in _parameters. BuildReelEngineComponent reads that field
 * to size its braking offset, so GetSlotParameters must have run before the reel engine is built.
 * The icon-model and experience hooks call the base version first and then add game-specific
 * components.
 */
namespace Plugin.Common.Slot.Factory.Components
{
    using System.Linq;
    using Plugin.Common.Slot.Components;
    using Plugin.Common.Slot.Footer;
    using Plugin.Common.Slot.Slot;
    using Plugin.Common.Slot.Slot.Slot77;
    using Plugin.Common.Slot.Slot.Slot89;
    using Plugin.VideoSlot;
    using ReelsEngine;

    internal class Slot89Builder : CommonGameStateMachineBuilder
    {
        /// <summary>
        /// Holds the parameters from the latest GetSlotParameters call. It stays null until that
        /// method runs.
        /// </summary>
        private JekyllsJackpotGraphicsSlotParams _parameters;

        protected override FooterComponent BuildFooterComponent()
        {
            return new Slot89FooterComponent() { IsMaxBetMode = true };
        }

        protected override void BuildWildActivatorComponent()
        {
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            // Each call replaces the stored instance, so the reel engine reads whichever
            // parameters were built last.
            _parameters = new JekyllsJackpotGraphicsSlotParams
            {
                SlotRows = 4,
                SlotColumns = 5,
                WildIcons = new System.Collections.Generic.List<IconDescr>
                {
                    new IconDescr(0, 1),
                    new IconDescr(2, 1),
                    new IconDescr(13, 1),
                },
                StackedIcons = new System.Collections.Generic.List<IconDescr>
                {
                    new IconDescr(0, 4),
                    new IconDescr(2, 4),
                    new IconDescr(13, 4),
                }
            };

            return _parameters;
        }

        public override void BuildIconModelComponent()
        {
            // Base first, then this game's own icon model is added as well.
            base.BuildIconModelComponent();
            _components.Add(new JekyllsJackpotIconModelComponent());
        }

        protected override void BuildIconEnumeratorComponent()
        {
            _components.Add(new GameConfigIconEnumeratorComponent());
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            // Base first, then fast cash, a welcome sound and this game's own draw-order component
            // are appended.
            base.BuildExperienceAndEvenSendersComponents();
            _components.Add(new JekyllsJackpotFastCashComponent());
            _components.Add(new WelcomeSoundComponent());
            _components.Add(new JekyllsJackpotIconsDrawOrderComponent());
        }

        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, Slots.Common.Plugin.Model.StartGameResponse startGame, Slots.Common.GameSession gameSession)
        {
            return new StaticLinesBetManager(gameSubTypeId, startGame, gameSession, EventAggregator);
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new Slot89ActionPlanBuilderComponent(FooterComponent));
        }

        protected override void BuildReelEngineComponent()
        {
            // Takes the largest Length among the stacked icons. This throws NullReferenceException
            // if _parameters is still null, and InvalidOperationException if StackedIcons is
            // empty.
            int brakingOffset = _parameters.StackedIcons.Max(x => x.Length);

            _components.Add(new BrakingOffsetReelEngineComponent(brakingOffset));
        }

        protected override void BuildIPadComponent(Slots.Common.SlotsGame game)
        {
            // Offset (-43, 5) and scale 1.085 are passed as named arguments.
            _components.Add(new IPadComponent(position: new Evtero.Vector2D(-43f, 5f), scale: new Evtero.Vector2D(1.085f, 1.085f)));
        }
    }
}
