/*
 * Footer that follows the game state machine to drive a free-spin multiplier display. Initialize
 * stores the state machine and hooks five transitions. The handlers switch the additional
 * free-spin mode and seed the starting multiplier. After each free spin they put the next
 * multiplier on fire and play two sounds spaced by a delay. Dispose unhooks the same handlers
 * before the base cleans up.
 */
using System;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using Plugin.Common.Slot.Footer;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;

namespace Plugin.Common.Slot.Factory.Components
{
    public class Slot78FooterWithMultiplier : FooterWithMultiplier
    {
        private const int HIDE_MULTIPLIER_PANEL_SOUND_DELAY = 1400;

        private GameStateMachine<SpinResponse> _gameStateMachine;

        /// <summary>
        /// The view is built on the free-spins scene, not on the footer scene, so _view animations
        /// play on the free-spins panel.
        /// </summary>
        public Slot78FooterWithMultiplier(SceneObject footerSceneObject, bool autoSpinEnabled, bool isMaxBetEnabled, SceneObject freeSpinsScene, MultiplierSoundComponent soundComponent, IEventAggregator eventAggregator)
            : base(footerSceneObject, autoSpinEnabled, isMaxBetEnabled, freeSpinsScene, soundComponent, new Slot78FooterWithMultiplierView(freeSpinsScene), eventAggregator)
        {
        }

        public void Initialize(GameStateMachine<SpinResponse> gameStateMachine)
        {
            _gameStateMachine = gameStateMachine;

            SubscribeReels();
        }

        /// <summary>
        /// Returns without subscribing when Initialize has supplied no state machine;
        /// UnSubscribeReels mirrors this check, so disposing an uninitialized footer unhooks
        /// nothing.
        /// </summary>
        protected void SubscribeReels()
        {
            if (_gameStateMachine == null)
            {
                return;
            }

            _gameStateMachine.Scatter.ParamedEntered += OnStartFreeSpins;
            _gameStateMachine.FreeSpin.ParamedExited += OnFreeSpinParamedExited;
            _gameStateMachine.Stop.ParamedEntered += OnStopSlotParamedEntered;
            _gameStateMachine.BeginGiftSpins.ParamedEntering += OnBeginGiftSpins;
            _gameStateMachine.BeginFreeSpins.ParamedEntered += OnBeginFreeSpins;
        }

        protected void UnSubscribeReels()
        {
            if (_gameStateMachine == null)
            {
                return;
            }

            _gameStateMachine.Scatter.ParamedEntered -= OnStartFreeSpins;
            _gameStateMachine.FreeSpin.ParamedExited -= OnFreeSpinParamedExited;
            _gameStateMachine.Stop.ParamedEntered -= OnStopSlotParamedEntered;
            _gameStateMachine.BeginGiftSpins.ParamedEntering -= OnBeginGiftSpins;
            _gameStateMachine.BeginFreeSpins.ParamedEntered -= OnBeginFreeSpins;
        }

        private void OnBeginGiftSpins(SpinResponse current, SpinResponse previous)
        {
            SetAdditionalFreeSpinsMode(false);
        }

        private void OnBeginFreeSpins(SpinResponse current, SpinResponse previous)
        {
            SetAdditionalFreeSpinsMode(true);
            SetInitMultiplierCount(current.IncreasingFreeSpinMultiplier);
        }

        private void OnStartFreeSpins(SpinResponse current, SpinResponse previous)
        {
            SetInitMultiplierCount(current.IncreasingFreeSpinMultiplier);
        }

        private void OnStopSlotParamedEntered(SpinResponse current, SpinResponse previous)
        {
            // Calls the base implementation directly because the override below is empty: a
            // virtual call to StartWinAnimstion does nothing, and the win animation runs from this
            // Stop-state handler instead.
            base.StartWinAnimstion(current.WinAmount, current.FreeSpinsAmount);
        }

        private void OnFreeSpinParamedExited(SpinResponse current, SpinResponse previous)
        {
            // Shows one above the server's current multiplier; for example,
            // IncreasingFreeSpinMultiplier 2 at the end of a free spin puts 3 on fire.
            StartSetMultiplierCountAnimation(current.IncreasingFreeSpinMultiplier + 1);
        }

        protected override void HideFreeSpinsFooter()
        {
            Utils.SetVisibility(_regularFooter, true);
            // _view is cast with as, so the activator stop is skipped if the view is not a
            // Slot78FooterWithMultiplierView.
            var view = _view as Slot78FooterWithMultiplierView;
            if (view != null)
            {
                view.StopActionActivator();
            }

            Utils.SetVisibility(_freeSpinsFooter, false);
        }

        /// <summary>
        /// Left empty, so virtual multiplier updates from the base class are dropped; the shown
        /// multiplier changes through StartSetMultiplierCountAnimation instead.
        /// </summary>
        protected override void SetMultiplierCount(long count)
        {
        }

        protected override void StartWinAnimstion(long win, long freeSpinsAmount)
        {
        }

        private void StartSetMultiplierCountAnimation(long count)
        {
            _view.MultiplierOnFire = count;
            _view.ShowFire();

            PlaySoundByIndex(0);
            // Not awaited: the method returns at once, and sound 1 follows after
            // HIDE_MULTIPLIER_PANEL_SOUND_DELAY.
            PlayHideMultiplierPanelSound();
        }

        private void PlaySoundByIndex(int soundIndex)
        {
            // Indexes past the end are skipped silently; the list holds the multiplier sounds the
            // component found, so index n is the n-th found sound.
            if (soundIndex < _soundComponent.MultiplierSounds.Count)
            {
                _soundComponent.MultiplierSounds[soundIndex].Stop();
                _soundComponent.MultiplierSounds[soundIndex].Play();
            }
        }

        private async void PlayHideMultiplierPanelSound()
        {
            await GameTimer.Wait(HIDE_MULTIPLIER_PANEL_SOUND_DELAY);
            PlaySoundByIndex(1);
        }

        protected override void PlayWinSound()
        {
            PlaySoundByIndex(2);
        }

        public override void Dispose()
        {
            // Unhooks the state machine first, so no handler fires during base disposal.
            UnSubscribeReels();
            base.Dispose();
        }

        public override void MoveIndicator(Vector2D offset)
        {
            _indicatorPosition += offset;
            base.MoveIndicator(offset);
        }
    }
}
