/*
 * Sets up a multi-engine slot by overriding hooks of MultiEngineComponentsBuilder. Nearly all of
 * them replace defaults with game-specific components appended to the shared _components list. Two
 * objects are shared between hooks through fields. The footer hook creates the total-win animation
 * component that the footer wraps and that BuildAdditionalComponents later adds.
 * BuildAdditionalComponents creates the animated reel engine component that the regular spin,
 * bonus spin, scatter and free-spins animation hooks all receive, so those four hooks depend on it
 * running first or they are handed null.
 */
using Evtero;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Scatter;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot102;
using Plugin.Common.Slot.Slot.Slot107;
using Plugin.Common.Slot.Slot.Slot107.Animations;
using Plugin.Common.Slot.Slot.Slot94;
using Plugin.Common.Slot.Slot.Slot97;
using Plugin.VideoSlot;
using Slots.Common;
using Slots.Common.Plugin.Model;
using Plugin.Common.Slot.Footer;

namespace Plugin.Common.Slot.Factory.Components
{
    internal class Slot107Builder : MultiEngineComponentsBuilder
    {
        /// <summary>
        /// Set only in BuildAdditionalComponents and shared by the four animation components, so
        /// they all get the same instance.
        /// </summary>
        private CheeseBurgerAnimReelEngineComponent _animReelEngineComponent;
        private TotalWinAnimationComponent _totalWinAnimationComponent;

        protected override void BuildWildActivatorComponent()
        {
        }

        /// <summary>
        /// Returns a new parameters object on every call.
        /// </summary>
        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new CheeseBurgerSlotParams();
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new CheeseBurgerIconModelComponent());
        }

        protected override void BuildLineRendererComponent()
        {
            _components.Add(new CheeseBurderLineRendererComponent());
        }

        protected override void BuildReelEngineComponent()
        {
            _components.Add(new CheeseBurgerReelEngineComponent());
        }

        protected override void BuildGameLogicComponent()
        {
            _components.Add(new CheeseBurgerGameStateMachineComponent());
        }

        public override void BuildReelsTouchAreaComponent()
        {
            _components.Add(new CheeseBurgerReelsTouchAreaComponent());
        }

        protected override void BuildSpinSoundModelsComponent()
        {
            _components.Add(new CheeseBurgerSpinSoundComponent());
        }

        /// <summary>
        /// The total-win component created here is kept in a field so BuildAdditionalComponents can
        /// add the same instance to the list.
        /// </summary>
        protected override FooterComponent BuildFooterComponent()
        {
            _totalWinAnimationComponent = new TotalWinAnimationComponent();
            return new CheeseBurgerFooterComponent(_totalWinAnimationComponent) { IsMaxBetMode = true };
        }

        protected override void BuildAnticipatorsActivatorComponent()
        {
            _components.Add(new CheeseBurgerAnticipatorActivatorComponent());
        }

        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, GameSession gameSession)
        {
            return new StaticLinesBetManager(gameSubTypeId, startGame, gameSession, EventAggregator);
        }

        protected override void BuildMegaBigWinComponents()
        {
            // Takes a big-win scene and a mega-win scene, each paired with the animation name to
            // play, plus a float setting passed as is.
            _components.Add(new CustomExtraWinComponent("slot/popups/bigwin/scene.object", "show", 
                "slot/popups/megawin/scene.object", "show", 0.8f));
        }

        protected override void BuildAdditionalComponents()
        {
            // Base components are added before the game-specific ones. The total-win component
            // added here is null unless BuildFooterComponent has already run.
            base.BuildAdditionalComponents();
            // Stored so the animation hooks below reuse this exact instance instead of creating
            // their own.
            _animReelEngineComponent = new CheeseBurgerAnimReelEngineComponent();
            _components.Add(_animReelEngineComponent);
            _components.Add(_totalWinAnimationComponent);
            _components.Add(new CheeseBurgerIconsPositionComponent());
            _components.Add(new AlternativeFreeSpinsBgSoundComponent());
            _components.Add(new AdditionalFreeSpinsBgComponent());
            _components.Add(new CheeseBurgerFreeSpinsPanelComponent());
            _components.Add(new CheeseBurgerChangeWildsIconsComponent());
            _components.Add(new CheeseBurgerFreeSpinsIconStopComponent());
        }

        /// <summary>
        /// Receives null if called before BuildAdditionalComponents, since that is where the shared
        /// reel engine component is created.
        /// </summary>
        protected override void BuildRegularSpinAnimationComponent()
        {
            _components.Add(new CheeseBurgerRegularSpinAnimationComponent(_animReelEngineComponent));
        }

        protected override void BuildBonusSpinAnimationComponent()
        {
            _components.Add(new CheeseBurgerBonusSpinAnimationComponent(_animReelEngineComponent));
        }

        protected override void BuildScatterAnimationComponent()
        {
            _components.Add(new CheeseBurgerScatterAnimationComponent(_animReelEngineComponent));
        }

        protected override void BuildFreeSpinsAnimationComponent()
        {
            _components.Add(new CheeseBurgerFreeSpinsAnimationComponent(_animReelEngineComponent));
        }
    }
}
