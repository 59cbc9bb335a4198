/*
 * Tracks whether the slot is in regular play, regular free spins or gift free spins by listening
 * to a game state machine, and turns changes into events. SetStateMachine must be called first: it
 * resets the state to Unknown and attaches handlers that route state entries and exits into
 * SetState, which compares old and new flags and raises start and stop events before StateChanged.
 * Ending free spins takes a separate path through EndOfFreeSpins. Autospin mode is a separate flag
 * whose setter raises its own start or stop event.
 */
using System;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Common.Infra
{
    public class SlotStateProvider
    {
        private SlotState _state;
        private bool _isAutospins;

        public SlotState State
        {
            get { return _state; }
        }

        public bool IsFreespins
        {
            get { return IsFreeSpinState(_state); }
        }

        public bool IsRegularFreespins
        {
            get { return IsRegularFreeSpins(_state); }
        }

        public bool IsGiftFreeSpins
        {
            get { return IsGiftFreeSpinsState(_state); }
        }

        /// <summary>
        /// Setting the same value raises nothing; only a real change raises StartAutospins or
        /// StopAutospins.
        /// </summary>
        public bool IsAutospins
        {
            get { return _isAutospins; }
            set
            {
                if (_isAutospins == value)
                    return;
                _isAutospins = value;
                if (value)
                    StartAutospins();
                else
                    StopAutospins();
            }
        }

        public void SetStateMachine(GameStateMachine<SpinResponse> stateMachine)
        {
            // Each call adds another set of handlers to the given machine, since none are removed
            // here.
            _state = SlotState.Unknown;
            // Once EndOfFreeSpins has exited and forced Regular, a later Idle entry finds the same
            // state and SetState returns early, so the stop events are not raised a second time.
            stateMachine.Idle.ParamedEntering += (c, p) => SetState(c, SlotState.Regular);
            stateMachine.BeginFreeSpins.ParamedExited += (c, p) => SetState(c, SlotState.RegularFreespins);
            stateMachine.FreeSpinRecovery.ParamedEntered += (c, p) => SetState(c, SlotState.RegularFreespins);
            stateMachine.FreeSpin.ParamedEntered += (c, p) => SetState(c, SlotState.RegularFreespins);
            
            stateMachine.GiftSpinRecovery.ParamedEntered += (c, p) => SetState(c, SlotState.GiftFreespins);
            stateMachine.BeginGiftSpins.ParamedExited += (c, p) => SetState(c, SlotState.GiftFreespins);
            stateMachine.GiftSpin.ParamedEntered += (c, p) => SetState(c, SlotState.GiftFreespins);
            
            // BeforeStopFreeSpins is raised on entering; the other stop events wait for the exit.
            stateMachine.EndOfFreeSpins.ParamedEntered += (c, p) => BeforeStopFreeSpins(c);
            // Leaving EndOfFreeSpins raises the stop events directly, without SetState. The
            // gift stop event is raised for gift free spins, otherwise the general stop event for
            // regular free spins. The state is then forced to Regular.
            stateMachine.EndOfFreeSpins.ParamedExited += (c, p) =>
                                                             {
                                                                 StopFreeSpins(c);
                                                                 if (IsGiftFreeSpinsState(_state))
                                                                     StopGiftFreeSpins(c);
                                                                 else if (IsRegularFreeSpins(_state))
                                                                     StopGeneralFreeSpins(c);
                                                                 OnStateChanged(SlotState.Regular, _state, c);
                                                             };
        }

        /// <summary>
        /// The states are flags, so each test checks whether a whole flag is contained. From
        /// Regular to RegularFreespins the order is StartGeneralFreeSpins, StartFreeSpins, then
        /// StateChanged; leaving free spins raises BeforeStopFreeSpins, StopFreeSpins, then the
        /// matching gift or general stop.
        /// </summary>
        private void SetState(SpinResponse response, SlotState value)
        {
            if (_state == value)
                return;
            var previous = _state;
            // If value contained both flags, only the general start would be raised, because of
            // the else.
            if (IsRegularFreeSpins(value) && !IsRegularFreeSpins(previous))
            {
                StartGeneralFreeSpins(response);
            }
            else if (IsGiftFreeSpinsState(value) && !IsGiftFreeSpinsState(previous))
            {
                StartGiftFreeSpins(response);
            }
            // If GiftFreespins and RegularFreespins share no bits, switching directly between them
            // raises one kind's start and the other kind's stop, but neither StartFreeSpins nor
            // the stop pair.
            if (IsFreeSpinState(value) && !IsFreeSpinState(previous))
            {
                StartFreeSpins(response);
            }
            if (!IsFreeSpinState(value) && IsFreeSpinState(previous))
            {
                BeforeStopFreeSpins(response);
                StopFreeSpins(response);
            }
            if (!IsGiftFreeSpinsState(value) && IsGiftFreeSpinsState(previous))
            {
                StopGiftFreeSpins(response);
            }
            else if (!IsRegularFreeSpins(value) && IsRegularFreeSpins(previous))
            {
                StopGeneralFreeSpins(response);
            }
            OnStateChanged(value, previous, response);
        }

        private void OnStateChanged(SlotState value, SlotState previous, SpinResponse response)
        {
            // _state is updated before StateChanged is raised, so handlers reading State see the
            // new value.
            _state = value;
            StateChanged(_state, previous, response);
        }

        private bool IsRegularFreeSpins(SlotState state)
        {
            return (state & SlotState.RegularFreespins) == SlotState.RegularFreespins;
        }

        private bool IsGiftFreeSpinsState(SlotState state)
        {
            return (state & SlotState.GiftFreespins) == SlotState.GiftFreespins;
        }

        private bool IsFreeSpinState(SlotState state)
        {
            return IsRegularFreeSpins(state) || IsGiftFreeSpinsState(state);
        }

        /// <summary>
        /// Every event starts with an empty delegate, so raising it needs no null check.
        /// </summary>
        public event Action<SlotState, SlotState, SpinResponse> StateChanged = delegate { };
        public event Action<SpinResponse> StartGeneralFreeSpins = delegate { };
        public event Action<SpinResponse> StartFreeSpins = delegate { };
        public event Action<SpinResponse> StartGiftFreeSpins = delegate { };
        public event Action<SpinResponse> BeforeStopFreeSpins = delegate { };
        public event Action<SpinResponse> StopGeneralFreeSpins = delegate { };
        public event Action<SpinResponse> StopFreeSpins = delegate { };
        public event Action<SpinResponse> StopGiftFreeSpins = delegate { };
        public event Action StartAutospins = delegate { };
        public event Action StopAutospins = delegate { };
    }
}
