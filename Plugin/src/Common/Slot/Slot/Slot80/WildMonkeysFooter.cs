/*
 * A footer that moves the free-spins border indicator left during banana peel free spins and puts
 * it back when gift spins begin. It remembers a home position for the indicator and keeps that
 * position in step with MoveIndicator. Initialize stores the state machine and subscribes to
 * BeginGiftSpins (entering) and BeginFreeSpins (entered). Dispose unsubscribes.
 */
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero;
using Evtero.Scene;
using Plugin.Common.Slot.Footer;
using Slots.Common;

namespace Plugin.Common.Slot.Slot.Slot80
{
    internal class WildMonkeysFooter : SpinStopFooter
    {
        private GameStateMachine<SpinResponse> _gameStateMachine;
        /// <summary>
        /// Home position of the indicator, captured at construction and updated by MoveIndicator.
        /// Restoring uses this value, so later moves are kept.
        /// </summary>
        private Vector2D _indicatorPosition;

        
        public WildMonkeysFooter(SceneObject footerSceneObject, bool autoSpinEnabled, bool isMaxBetEnabled, IEventAggregator eventAggregator)
            : base(footerSceneObject, autoSpinEnabled, isMaxBetEnabled,eventAggregator)
        {
            _indicatorPosition = _borderIndicator.Model.Position;
        }

        public TextSceneObject TotalWin => _textWin;

        /// <summary>
        /// Reading this needs Initialize to have run first. Otherwise
        /// SetAdditionalFreeSpinsMode(true) dereferences a null state machine.
        /// </summary>
        private SpinResponse CurrentResponse => _gameStateMachine.Stop.CurrentResponse;

        public void OffSetFsBorder()
        {
            // The shift is relative to the current position and equals 60% of the home X. For
            // example, a home X of 200 moves the indicator 120 to the left. Calling this twice
            // shifts it twice.
            _borderIndicator.Model.Position -= new Vector2D(_indicatorPosition.X*0.6f,0);
        }

        public void Initialize(GameStateMachine<SpinResponse> gameStateMachine)
        {
            _gameStateMachine = gameStateMachine;
            SubscribeReels();
        }

        void OnBeginGiftSpins(SpinResponse current, SpinResponse previous)
        {
            SetAdditionalFreeSpinsMode(false);
        }

        void OnBeginFreeSpins(SpinResponse current, SpinResponse previous)
        {
            SetAdditionalFreeSpinsMode(true);
        }

        /// <summary>
        /// Enabling shifts the border only in banana peel mode. Disabling always snaps the
        /// indicator back to the home position.
        /// </summary>
        public override void SetAdditionalFreeSpinsMode(bool enable)
        {
            if (enable)
            {
                if (CurrentResponse.freeSpinModeId == WildMonkeysConstants.BANANA_PEEL_FREESPINS_ID)
                {
                    OffSetFsBorder();
                }
            }
            else
            {
                 _borderIndicator.Model.Position = _indicatorPosition ;
            }
        }

        public override void MoveIndicator(Vector2D offset)
        {
            // The home position is updated before the base moves the indicator, so a later restore
            // lands on the moved spot.
            _indicatorPosition+=offset;
            base.MoveIndicator(offset);
        }

        void SubscribeReels()
        {
            // If Initialize was given null, nothing is subscribed and the footer never changes
            // mode by itself.
            if (_gameStateMachine == null)
            {
                return;
            }

            _gameStateMachine.BeginGiftSpins.ParamedEntering += OnBeginGiftSpins;
            _gameStateMachine.BeginFreeSpins.ParamedEntered += OnBeginFreeSpins;
        }

        void UnSubscribeReels()
        {
            if (_gameStateMachine == null)
            {
                return;
            }

            _gameStateMachine.BeginGiftSpins.ParamedEntering -= OnBeginGiftSpins;
            _gameStateMachine.BeginFreeSpins.ParamedEntered -= OnBeginFreeSpins;
        }

        public override void Dispose()
        {
            UnSubscribeReels();
            base.Dispose();
        }
    }
}
