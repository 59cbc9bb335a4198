/*
 * Wires the banana peel free-spins animation into the game state machine. Load keeps the context
 * and creates the animation, and ProcessEnvironment creates the wild activator. Initialize then
 * wraps the animations of six stop-related transitions so that banana peel free spins first send
 * PopupIsOpened and play the opening animation. Banana peel wild animations are stopped on every
 * reel when a request starts and when free spins end. At the end of free spins the video scene is
 * also unloaded.
 */
using System.Collections.Generic;
using BrivaRix.Common.Utils;
using Evtero.Actions;
using Evtero.Content;
using ReelsEngine;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Events;
using Plugin.Common.Slot.Footer;
using Evtero.Entities;
using Evtero;
using Evtero.Scene;
using ReelsEngine.BaseGame;

namespace Plugin.Common.Slot.Slot.Slot80
{
    internal class WildMonkeysBananaPeelSpinsAnimationComponent : CommonWildActivatorComponent
    {
        private readonly FooterComponent _footerComponent;
        private BaseReelsGame _reelsGame;
        private GameStateMachine<SpinResponse> _gameStateMachine;
        private IReelAnimationActivator _wildActivator;
        private WildMonkeysBananaPeelSpinsAnimation _animation;
        /// <summary>
        /// The response is read from the Stop state when it is used, so the lazy animation sees the
        /// response that is current when it is built.
        /// </summary>
        private SpinResponse CurrentResponse => _gameStateMachine.Stop.CurrentResponse;

        public WildMonkeysBananaPeelSpinsAnimationComponent(FooterComponent footerComponent, int slotColumns, IEnumerable<IconDescr> wildIndexes, int maxWildsPerReel = 1)
            : base(slotColumns, wildIndexes, maxWildsPerReel)
        {
            _footerComponent = footerComponent;
        }

        public override void Load(LoadContext context)
        {
            _reelsGame = context.ReelsGame;
            _contentManager = context.ContentManager;
            _scene = context.Scene;
            _animation = new WildMonkeysBananaPeelSpinsAnimation(context);
            base.Load(context);
        }

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            _wildActivator = CreateWildActivator(_scene, _contentManager, environment, _sceneBuilder);
            _wildActivator.Engine = environment.ReelEngine;
        }

        public override void Initialize()
        {
            base.Initialize();
            _gameStateMachine = _reelsGame.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
            // HideExpandedWilds is hooked to both the end of free spins and the entry into each
            // new request. As a result, wilds from the previous spin are stopped before the next
            // one.
            _gameStateMachine.EndOfFreeSpins.Entered += HideExpandedWilds;
            _gameStateMachine.EndOfFreeSpins.Entered += UnloadAnimationResources;
            _gameStateMachine.MakeRequest.Entering += HideExpandedWilds;

            AddAnimationOnTransition(_gameStateMachine.MakeRequestToStopRegularSpin);
            AddAnimationOnTransition(_gameStateMachine.MakeRequestToStopBeginFreeSpin);
            AddAnimationOnTransition(_gameStateMachine.MakeRequestToStopBeginGift);
            AddAnimationOnTransition(_gameStateMachine.MakeRequestToStopFreeSpin);
            AddAnimationOnTransition(_gameStateMachine.MakeRequestToStopGift);
            AddAnimationOnTransition(_gameStateMachine.MakeRequestToStopScatter);
        }

        public override void Unsubscribe()
        {
            // Returns early when Initialize never ran or the states are missing, so Unsubscribe
            // can be called at any time.
            if (_gameStateMachine == null || _gameStateMachine.EndOfFreeSpins == null ||
                _gameStateMachine.MakeRequest == null)
            {
                return;
            }
            _gameStateMachine.EndOfFreeSpins.Entered -= HideExpandedWilds;
            _gameStateMachine.EndOfFreeSpins.Entered -= UnloadAnimationResources;
            _gameStateMachine.MakeRequest.Entering -= HideExpandedWilds;
        }

        void HideExpandedWilds()
        {
            // Stops row 0 of every reel counted by _wildReels. The null-conditional call makes
            // this a no-op if ProcessEnvironment has not created the activator.
            for (var reelIndex = 0; reelIndex < _wildReels.Count; reelIndex++)
            {
                _wildActivator?.Stop(reelIndex, 0, WildMonkeysConstants.BANANA_PEEL_WILD_INDEX, 0);
            }
        }

        void AddAnimationOnTransition(ResponseTransition<SpinResponse> transition)
        {
            // The transition's existing animation is captured once, when the transition is
            // wrapped. The wrapper always ends by playing that captured animation.
            var currentAnimation = transition.Animation;
            transition.SetLazyAnimation(() =>
            {
                // The condition needs footer free-spins mode and the banana peel mode id, and
                // either a non-gift response or a gift that is just beginning. For example, a gift
                // continuation (IsGift true, IsBegin false) plays only the original animation.
                if (_footerComponent.Footer.IsFreeSpins &&
                    (!CurrentResponse.FreeSpins.IsGift ||
                     (CurrentResponse.FreeSpins.IsGift && CurrentResponse.FreeSpins.IsBegin)) &&
                     CurrentResponse.freeSpinModeId == WildMonkeysConstants.BANANA_PEEL_FREESPINS_ID)
                {
                    // Order matters here. The popup message goes out first, then the banana peel
                    // intro plays, then the transition's own animation.
                    return new SequenceAction(
                        new FuncAction(() => MachineEnvironment.EventAggregator.SendMessageAsync<SlotEvents.PopupIsOpened>()),
                        new SequenceAction(_animation.GetStartAnimationActions(CurrentResponse, _wildActivator)),
                        currentAnimation);
                }
                return currentAnimation;
            });
        }

        void UnloadAnimationResources()
        {
            _animation.UnLoadVideoScene();
        }

        public override void Dispose()
        {
            // The animation may be null if Load never ran.
            _animation?.Dispose();
            base.Dispose();
        }
    }
}
