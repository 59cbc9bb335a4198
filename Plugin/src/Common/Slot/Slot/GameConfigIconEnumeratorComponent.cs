/*
 * Feeds the icon enumerator spin reels taken from the game config instead of the start-game
 * response, with separate sets for regular, free and gift spins. When the environment is
 * processed, it prepares all three sets through the reels preparer and then lets the base install
 * them. After that, slot state events swap the enumerator's reels as free or gift spins start and
 * stop. The first set installed is chosen from the last spin result in the game response.
 */
using System.Collections.Generic;
using Evtero.Content;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.Plugin.Model;
using Plugin.Common.Slot.Common.Infra;
using Plugin.Common.Slot.Slot;

namespace Plugin.Common.Slot.Slot
{
	internal class GameConfigIconEnumeratorComponent : IconEnumeratorComponent {
        protected List<List<int>> _regularSpinReels;
        protected List<List<int>> _freeSpinReels;
        protected List<List<int>> _giftSpinReels;
        private readonly IConfigReelsPreparer _reelsPreparer;

        private IGameConfig _gameConfig;

        protected IGraphicsSlotParams _slotParams;
        private SlotStateProvider _slotState;

        /// <summary>
        /// Defaults to DefaultConfigReelsPreparer, which transposes the configured arrays.
        /// </summary>
        public GameConfigIconEnumeratorComponent() {
            _reelsPreparer = new DefaultConfigReelsPreparer();
        }

        public GameConfigIconEnumeratorComponent(IConfigReelsPreparer reelsPreparer) {
            _reelsPreparer = reelsPreparer;
        }

        public override void ProcessEnvironment(MachineEnvironment environment) {
            _gameConfig = environment.ReelsGame.GameConfig;
            _slotParams = environment.SlotParams;
            _slotState = environment.SlotState;

            // Reels must be prepared before base.ProcessEnvironment, because that call runs
            // PrepareEnumerator, which reads the reel sets through GetSpinedReels.
            PrepareReels();
            base.ProcessEnvironment(environment);
        }

        protected virtual void PrepareReels() {
            // Each set falls back down a chain when its own config has no reels. Free and gift
            // spins use the regular reels, then the static ones; regular spins use the static
            // ones. If every level is null, the preparer receives null.
            _regularSpinReels = _reelsPreparer.PrepareReels(_gameConfig.RegularSpinConfig.SpinedReels ?? _gameConfig.StaticConfig.SpinedReels, _slotParams);
            _freeSpinReels = _reelsPreparer.PrepareReels(_gameConfig.FreeSpinConfig.SpinedReels ?? _gameConfig.RegularSpinConfig.SpinedReels ?? _gameConfig.StaticConfig.SpinedReels, _slotParams);
            _giftSpinReels = _reelsPreparer.PrepareReels(_gameConfig.GiftSpinConfig.SpinedReels ?? _gameConfig.RegularSpinConfig.SpinedReels ?? _gameConfig.StaticConfig.SpinedReels, _slotParams);
        }

        /// <summary>
        /// Relies on _slotState from ProcessEnvironment, so it must run after that call;
        /// Unsubscribe removes the same three handlers.
        /// </summary>
        public override void Subscribe() {
            _slotState.StartGeneralFreeSpins += OnStartGeneralFreeSpins;
            _slotState.StartGiftFreeSpins += OnStartGiftFreeSpins;
            _slotState.StopFreeSpins += OnStopFreeSpins;
        }

        protected virtual void OnStopFreeSpins(SpinResponse spinResponse) {
            _iconEnumerator.SetSpinedReels(_regularSpinReels);
        }

        protected virtual void OnStartGiftFreeSpins(SpinResponse spinResponse) {
            _iconEnumerator.SetSpinedReels(_giftSpinReels);
        }

        protected virtual void OnStartGeneralFreeSpins(SpinResponse spinResponse) {
            _iconEnumerator.SetSpinedReels(_freeSpinReels);
        }

        /// <summary>
        /// Overridden to set the spined reels before the initial ones, with the spined set chosen
        /// by the property below.
        /// </summary>
        protected override void PrepareEnumerator() {
            _iconEnumerator.SetSpinedReels(GetSpinedReels);
            _iconEnumerator.SetInitialReels(GetInitialReels);
        }

        protected override List<List<int>> GetSpinedReels {
            get {
                SpinResult lastSpinResult = _responseWrapper.GameResponse.lastSpinResult;
                // No pending free spins means regular reels; otherwise the nextSpinWillBeGift flag
                // picks gift reels over general free-spin reels.
                if (lastSpinResult.totalFreeSpins == 0) {
                    return _regularSpinReels;
                }
                return lastSpinResult.nextSpinWillBeGift ? _giftSpinReels : _freeSpinReels;
            }
        }

        public override void Unsubscribe() {
            _slotState.StartGeneralFreeSpins -= OnStartGeneralFreeSpins;
            _slotState.StartGiftFreeSpins -= OnStartGiftFreeSpins;
            _slotState.StopFreeSpins -= OnStopFreeSpins;
        }
    }
}
