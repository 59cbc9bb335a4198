/*
 * Runs the multiplier animation as a runner step for spins whose response carries a random
 * multiplier above 1, then messages the promo component. Load builds the animation from the
 * footer, and Initialize initializes it and fetches the game state machine. Run reads the response
 * held by that machine's Stop state, so the calls must come in that order.
 */
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Content;
using Evtero.Entities;
using Evtero.Scene;
using Plugin.Common.Slot.Components;
using ReelsEngine;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.BaseGame;
using ReelsEngine.Systems;

namespace Plugin.Common.Slot.Slot.Slot80
{
    using Plugin.Common.Slot.Footer;

    internal class WildMonkeysMonkeyMultipliersAnimationComponent : SlotComponent, IRunnerComponent
    {
        private BaseReelsGame _reelsGame;
        private WildMonkeysMonkeyMultipliersAnimation _animation;
        private GameStateMachine<SpinResponse> _gameStateMachine;
        private readonly FooterComponent _footerComponent;

        public WildMonkeysMonkeyMultipliersAnimationComponent(FooterComponent footerComponent)
        {
            _footerComponent = footerComponent;
        }

        private SpinResponse CurrentResponse
        {
            get { return _gameStateMachine.Stop.CurrentResponse; }
        }

        public override void Load(LoadContext context)
        {
            _reelsGame = context.ReelsGame;
            _animation = new WildMonkeysMonkeyMultipliersAnimation(context, _footerComponent.Footer); 
        }

        public override void Initialize()
        {
            _animation.Initialize();
            _gameStateMachine = _reelsGame.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
        }

        public async void Run(Awaiter<bool> awaiter)
        {
            // Multipliers of 1 or less return before AddRef, so the awaiter is never held for
            // them.
            if (CurrentResponse.RandomEventMultiplier <= 1)
            {
                return;
            }

            // Holding the awaiter keeps the runner waiting until Release below, after both the
            // animation and the promo message.
            awaiter.AddRef();

            // Animation
            await _animation.StartAnimation(CurrentResponse);
            RunMultiplierTrigger();
            
            awaiter.Release();
        }

        private void RunMultiplierTrigger()
        {
            // Sent only after the animation task completes, carrying the same response.
            CommunicationComponentsManager.SendMessage("RandomMultiplierPromoComponent", new PromoSlotComponentMessage(CurrentResponse));
        }

        public override void Dispose()
        {
            if (_animation != null)
            {
                _animation.Dispose();
            }

            base.Dispose();
        }
    }
}
