/*
 * Shows free-spin and gift-spin award pop-ups and switches gift mode on and off by hooking state
 * entries of the reels game's state machine. Load must run before Initialize, which reads the
 * scene and reels game that Load stores. The begin states send a GiftFreeSpins message and resume
 * the state machine once the pop-up releases its awaiter. A gift spin turns the bet's gift flags
 * on and updates footer, bet and lines, and entering idle turns the flags off again. Unsubscribe
 * detaches the handlers and drops every reference.
 */
namespace Plugin.Common.Slot.Components
{
    using BrivaRix.Common.Utils;
    using Evtero;
    using Evtero.Entities;
    using Evtero.Events;
    using Evtero.Scene;
    using Evtero.States;
    using NameConventions;
    using ReelsEngine;
    using ReelsEngine.BaseGame;
    using ReelsEngine.BaseGame.GameStateMachine;
    using ReelsEngine.BaseGame.GameStateMachine.States;
    using ReelsEngine.BaseGame.ReelNetAPI;
    using ReelsEngine.EventArgs.FreeSpins;
    using Plugin.Common.Slot.Events;
    using static Plugin.Common.Slot.Events.BetEvents;
    using static Plugin.Common.Slot.Events.FooterEvents;
    using static Plugin.Common.Slot.Events.SlotEvents;
    using Slots.Common;
    using Slots.Common.Plugin.Model;
    using VideoSlot;

    /// <summary>
    /// Displays a pop-up with number of awarded free spins in gift spins.
    /// </summary>
    internal class GiftFreeSpinsPopupComponent : SlotComponent
    {
        private GameStateMachine<SpinResponse> _gameStateMachine;
        private BaseReelsGame _reelsGame; 
        private SceneObject FreeSpinsBg;
        private SceneObject _scene;
        private Plugin.VideoSlot.GameFeatureManager _gameFeatureManager;

        /// <summary>
        /// Initializes this component.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize(); 
            _gameFeatureManager = MachineEnvironment.BetManager;

            // Looked up by the sound container's name and may be null; the handlers that post
            // background states check for that.
            FreeSpinsBg = _scene.BFSearch<SceneObject>(NameConvention.Sounds.FreeSpinsSoundContainer); 
            _gameStateMachine = _reelsGame.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
            _gameStateMachine.BeginGiftSpins.ParamedEntering += OnBeginGiftSpins;
            _gameStateMachine.BeginFreeSpins.ParamedEntering += OnBeginFreeSpins;
            _gameStateMachine.GiftSpin.ParamedEntering += OnGiftSpin;
            _gameStateMachine.Idle.Entering += OnGiftToEndFreeSpin; 
        }

        private void OnGiftToEndFreeSpin()
        {
            // Undoes OnGiftSpin: the gift flags go off for the bet of the idle state's current
            // response.
            _gameFeatureManager.SetGiftFlags(_gameStateMachine.Idle.CurrentResponse.Bet.Value, false);
        }

        /// <summary>
        /// Unsubscribes this component from all external events.
        /// </summary>
        public override void Unsubscribe()
        {
            // Null if Initialize never ran, so detaching is skipped then, but the references are
            // still cleared.
            if (_gameStateMachine != null)
            {
                _gameStateMachine.BeginGiftSpins.ParamedEntering -= this.OnBeginGiftSpins;
                _gameStateMachine.BeginFreeSpins.ParamedEntering -= OnBeginFreeSpins;
                _gameStateMachine.GiftSpin.ParamedEntering -= OnGiftSpin;
                _gameStateMachine.Idle.Entering -= OnGiftToEndFreeSpin;
            }
            _gameStateMachine = null;
            _reelsGame = null;
            FreeSpinsBg = null; 
            _scene = null;
            _gameFeatureManager = null;
        }

        /// <summary>
        /// Sets the given load context to prepare this component for work.
        /// </summary>
        /// <remarks>This call must be synchronous.</remarks>
        public override void Load(Slot.LoadContext context)
        {
            _reelsGame = context.ReelsGame;
            _scene = context.Scene;
        }
        private async void OnBeginFreeSpins(SpinResponse current, SpinResponse previous)
		{
			// One reference is taken before sending, so the await ends only when the pop-up
			// releases it; only then is the state machine resumed and the background shown.
			Awaiter awaiter = new Awaiter();
			awaiter.AddRef();
			// Gift spins are left out of the count: 15 current free spins of which 5 are gift
			// spins shows 10.
			MachineEnvironment.EventAggregator.SendMessage<GiftFreeSpins>(new GiftFreeSpins(awaiter, current.CurrentFreeSpins - current.giftFreeSpins, current.FreeSpins.IsGift, current.freeSpinModeId), null);
			await awaiter;
			_gameStateMachine.Resume();
			if (FreeSpinsBg != null) {
				FreeSpinsBg.PostStateMachineEvent(NameConvention.Slot.BgFsShowState);
			}
		}

        private async void OnBeginGiftSpins(SpinResponse current, SpinResponse previous)
        {
            Awaiter awaiter = new Awaiter();
            awaiter.AddRef(); 
            // Here the full free-spin count is shown, and no background state follows.
            MachineEnvironment.EventAggregator.SendMessage(new GiftFreeSpins(awaiter, current.FreeSpins.Count, current.FreeSpins.IsGift, current.freeSpinModeId));
            await awaiter;
            _gameStateMachine.Resume();
        }

        private void OnGiftSpin(SpinResponse current, SpinResponse previous)
        {
            // The flags go on before the bet and lines messages are sent, and those messages read
            // their values from the feature manager afterwards.
            _gameFeatureManager.SetGiftFlags(current.Bet.Value, true);
            
            MachineEnvironment.EventAggregator.SendMessageAsync(new FooterModeEvent(true));
            MachineEnvironment.EventAggregator.SendMessageAsync(new BetChanged(_gameFeatureManager.FeatureValue, _gameFeatureManager.TotalFeatureValue));
            MachineEnvironment.EventAggregator.SendMessageAsync(new LinesChanged(_gameFeatureManager.LinesCount, _gameFeatureManager.TotalFeatureValue) {Draw = false});

            // Switching needs the background and more than three state-machine children. When the
            // first active state is not the gift-enabled one, default is posted and then the gift
            // state; nothing is posted if no state is active.
            if(FreeSpinsBg != null) 
            if (FreeSpinsBg.StateMachine.Children.Count > 3)
            {
                string backType = NameConvention.Slot.BgGiftEnabled;
                if (FreeSpinsBg.StateMachine.ActiveStates.Count > 0 && FreeSpinsBg.StateMachine.ActiveStates[0].Id != backType)
                {
                    FreeSpinsBg.StateMachine.PostEvent(new ParamEvent<FastString>("default"));
                    FreeSpinsBg.StateMachine.PostEvent(new ParamEvent<FastString>(backType));
                }
            }            
        }
    }
}
