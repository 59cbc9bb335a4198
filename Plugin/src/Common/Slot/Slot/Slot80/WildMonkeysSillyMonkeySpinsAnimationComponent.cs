/*
 * Plays the silly-monkey animation after a winning spin in free-spin mode 2, then shows the spin's
 * win in the footer. Load creates the animation, and Initialize initializes it and subscribes to
 * the end of free spins to unload its video scene. Unsubscribe removes that handler again.
 * CurrentResponse reads the response from the state machine's Stop state on every access, so it is
 * valid only after Initialize.
 */
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Footer;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot80
{
    internal class WildMonkeysSillyMonkeySpinsAnimationComponent : SlotComponent, IRunnerComponent
    {
        private readonly FooterComponent _footerComponent;
        private readonly WildMonkeysFreeSpinsBgSoundComponent _freeSpinsBgSoundComponent;
        private BaseReelsGame _reelsGame;
        private GameStateMachine<SpinResponse> _gameStateMachine;

        private WildMonkeysSillyMonkeySpinsAnimation _animation;
        
        public WildMonkeysSillyMonkeySpinsAnimationComponent(FooterComponent footerComponent, WildMonkeysFreeSpinsBgSoundComponent freeSpinsBgSoundComponent)
        {
            _footerComponent = footerComponent;
            _freeSpinsBgSoundComponent = freeSpinsBgSoundComponent;
        }

        public override void Load(LoadContext context)
        {
            _reelsGame = context.ReelsGame;
            _animation = new WildMonkeysSillyMonkeySpinsAnimation(context, _freeSpinsBgSoundComponent);
        }

        public override void Initialize()
        {
            _animation.Initialize(_reelsGame);
            _gameStateMachine = _reelsGame.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
            _gameStateMachine.EndOfFreeSpins.Entered += UnloadAnimationResources;
        }

        public override void Unsubscribe()
        {
            // Unsubscribe can run when Initialize never did, so it returns without touching the
            // state machine.
            if (_gameStateMachine == null || _gameStateMachine.EndOfFreeSpins == null)
            {
                return;
            }
            _gameStateMachine.EndOfFreeSpins.Entered -= UnloadAnimationResources;
        }

        private SpinResponse CurrentResponse
        {
            get { return _gameStateMachine.Stop.CurrentResponse; }
        }

        public async void Run(Awaiter<bool> awaiter)
        {
            // Plays on free spins that are not gifted, or on the first gifted spin. The response
            // must also be in free-spin mode 2 and have at least one win line.
            if (_footerComponent.Footer.IsFreeSpins && (!CurrentResponse.FreeSpins.IsGift ||
                CurrentResponse.FreeSpins.IsGift && CurrentResponse.FreeSpins.IsBegin) && 
                CurrentResponse.freeSpinModeId == 2 && CurrentResponse.WinLines.Count > 0)
            {
                // The awaiter is referenced only while the animation runs, and is released once it
                // finishes.
                awaiter.AddRef();
                await _animation.StartAnimation(CurrentResponse);
                awaiter.Release();
            }
            // The footer always gets the win, divided back by RandomEventMultiplier when that is
            // positive. A WinAmount of 300 with multiplier 3 shows 100, and a multiplier of 0
            // shows WinAmount unchanged.
            _footerComponent.Footer.SetWin(CurrentResponse.RandomEventMultiplier > 0
                ? CurrentResponse.WinAmount/CurrentResponse.RandomEventMultiplier
                : CurrentResponse.WinAmount, 0);
        }

        private void UnloadAnimationResources()
        {
            _animation.UnLoadVideoScene();
        }
        
        public override void Dispose()
        {
            if (_animation!=null)
            {
                _animation.Dispose();
            }
            base.Dispose();
        }
    }
}
