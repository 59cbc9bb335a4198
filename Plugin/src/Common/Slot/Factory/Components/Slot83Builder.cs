/*
 * Configures a slot game on CommonGameStateMachineBuilder with its own footer, game state machine,
 * icon model, reel engine, action-plan builder, event senders and start animation. Bets go through
 * a StaticLinesBetManager. The action-plan hook shares one icon-cloning component between the list
 * and the action-plan builder. The experience hook runs the base version first and then appends a
 * scatter selector, a reel-stopped component, a draw-order rule for the cloning icons and a
 * free-spins sound.
 */
namespace Plugin.Common.Slot.Factory.Components
{
    using Plugin.Common.Slot.Components;
    using Plugin.Common.Slot.Footer;
    using Plugin.Common.Slot.Slot;
    using Plugin.Common.Slot.Slot.Slot83;
    using Plugin.Common.Slot.Slot.Slot83.Respin;
    using Plugin.Common.Slot.SlotEventSenders;
    using Slots.Common.Plugin.Model;
    using VideoSlot;
    using Plugin.VideoSlot;

    internal class Slot83Builder : CommonGameStateMachineBuilder
    {
        protected override FooterComponent BuildFooterComponent()
        {
            // Max bet mode is turned on for the footer before it is returned to the base builder.
            return new MagicShowFooterComponent {IsMaxBetMode = true};
        }

        protected override void BuildWildActivatorComponent()
        {
        }

        /// <summary>
        /// Replaces the base game logic with this game's own state machine component.
        /// </summary>
        protected override void BuildGameLogicComponent()
        {
            _components.Add(new MagicShowGameStateMachineComponent());
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new MagicShowSlotsParams();
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new MagicShowIconModelComponent());
        }

        protected override void BuildReelEngineComponent()
        {
            _components.Add(new MagicShowReelEngineComponent());
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            // Kept in a local so the one instance is both added to the list and passed to the
            // action-plan builder, and it is added ahead of that builder.
            MagicShowIconsCloningComponent iconsCloned = new MagicShowIconsCloningComponent();
            _components.Add(iconsCloned);
            _components.Add(new MagicShowActionPlanBuilderComponent(iconsCloned));
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            // Base runs first, so the components below follow its own.
            base.BuildExperienceAndEvenSendersComponents();
            _components.Add(new MagicShowScatterGameSelectorComponent());
            _components.Add(new MagicShowReelStopedComponent());
            // The cloning icon and the cloning-man animation indices get draw priority, with null
            // as the second argument.
            _components.Add(new DefaultIconsDrawOrderComponent(new System.Collections.Generic.List<int>
            {
                MagicShowConstats.CLONING_ICON_INDEX,
                MagicShowConstats.CLONING_MAN_ANIMATION_INDEX,
            }, null));

            // Three string arguments, unlike the four passed by the dragon-chase builder.
            _components.Add(new AlternativeFreeSpinsBgSoundComponent("on", "default", "fs_sound"));
        }

        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, Slots.Common.GameSession gameSession)
        {
            // The builder's EventAggregator is passed through to the manager.
            return new StaticLinesBetManager(gameSubTypeId, startGame, gameSession, EventAggregator);
        }
        
        protected override void BuildEventSenders()
        {
            _components.Add(new MagicShowFooterEventSenderComponent());
            _components.Add(new PopupEventSenderComponent());
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new MagicShowStartSlotAnimationComponent());
        }

        protected override void BuildMegaBigWinComponents()
        {
            // The same popup paths, names and 0.5f value are used as in the dragon-chase builder.
            _components.Add(new CustomExtraWinComponent(
                "slot/popups/bigwin/scene.object", "show", 
                "slot/popups/megawin/scene.object", "show",
                0.5f
            ));
        }
    }
}
