/*
 * Keeps the latest start-game and spin responses and derives the current spin state from them.
 * Both ParseResponse overloads pass the spin result to UpdateForGiftsFreeSpins. That method reads
 * the state left by the previous call and uses the feature manager stored by the start-game
 * overload, so that overload must run before any spin is parsed.
 */
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using XLog;

namespace Plugin.Common.Slot {
    public class ResponseWrapper {
        public StartGameResponse GameResponse { get; private set; }
        public SpinGameResponse SpinGameResponse { get; private set; }
        public ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse REStartGameResponse;


        public bool AutoSpinEnabled {
            get { return _pluginFeatures.IsAutoSpinEnabled; }
        }


        public bool IsNeedUpdateBets { get; set; }

        public SpinsState CurrentSpinsState { get; set; }

        public long CountFreeSpinsStarted{ get; private set; }

        public SpinResult SpinResult { get; private set; }

        private Plugin.VideoSlot.GameFeatureManager _gameFeatureManager;
        private readonly PluginFeatures _pluginFeatures;

        public ResponseWrapper(PluginFeatures pluginFeatures) {
            _pluginFeatures = pluginFeatures;
        }

        public void SetREStartGameResponse(ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse response){
            REStartGameResponse = response;
        }

        public void ParseResponse(StartGameResponse response,Plugin.VideoSlot.GameFeatureManager gameFeatureManager) {
            GameResponse = response;
            _gameFeatureManager = gameFeatureManager;

            UpdateForGiftsFreeSpins(response.lastSpinResult);

            // A free-spin round that also includes gifts becomes StartFreeSpins, counting only the
            // spins that were not gifted: 12 free spins with 4 gifts give 8.
            if (CurrentSpinsState == SpinsState.FreeSpins && response.lastSpinResult.giftFreeSpins > 0) {
                CurrentSpinsState = SpinsState.StartFreeSpins;
                CountFreeSpinsStarted = response.lastSpinResult.freeSpins - response.lastSpinResult.giftFreeSpins;
            }
        }

        public void ParseResponse(SpinGameResponse response, Plugin.VideoSlot.GameFeatureManager gameFeatureManager) {
            // Clears the bet-update flag so it reports only what this spin set.
            Reset();

            SpinResult = response.spinResult;
            SpinGameResponse = response;

            UpdateForGiftsFreeSpins(response.spinResult);
        }

        private void UpdateForGiftsFreeSpins(SpinResult response) {
            // Checks run in priority order: gifts (only with no re-spins), then re-spins, then
            // free spins, else ordinary.
            if (_gameFeatureManager.IsGiftFreeSpins(response) && response.reSpinCount == 0) {
                // Gifts arriving during free spins become StartGifts with the gift count;
                // otherwise they become plain Gifts. Either way the lines go to the maximum and
                // the bets are flagged for an update.
                if (CurrentSpinsState == SpinsState.FreeSpins) {
                    CurrentSpinsState = SpinsState.StartGifts;
                    CountFreeSpinsStarted = response.giftFreeSpins;
                } else {
                    CurrentSpinsState = SpinsState.Gifts;
                }

                _gameFeatureManager.SetLinesCount(_gameFeatureManager.MaxLinesCount);
                IsNeedUpdateBets = true;
                return;
            }

            if (response.reSpinCount > 0) {
                CurrentSpinsState = SpinsState.ReSpins;
                return;
            }

            if (response.freeSpins > 0) {
                CurrentSpinsState = SpinsState.FreeSpins;
                return;
            }

            CurrentSpinsState = SpinsState.Ordinary;
        }

        private void Reset() {
            IsNeedUpdateBets = false;
        }
    }
}
