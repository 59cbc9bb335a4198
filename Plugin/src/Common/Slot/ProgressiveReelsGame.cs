using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot {

    /// <summary>
    /// Class with additional params for games with progressive minigame
    /// </summary>
    public class ProgressiveReelsGame : ReelsEngine.BaseGame.BaseReelsGame {
        private bool _pauseAutospins;
        private int _progressiveGameId;
        public ProgressiveReelsGame(IGameConfig gameConfig, int progressiveGameId, int maxReSpinsQuantity = 0)
            :base(gameConfig, maxReSpinsQuantity) {
            _progressiveGameId = progressiveGameId;
        }

        /// <summary>
        /// While paused, autospin requests are dropped, not queued.
        /// </summary>
        protected override void DoAutoSpin() {
            if (!_pauseAutospins) {
                base.DoAutoSpin();
            }
        }

        /// <summary>
        /// Sets the flag of autospin pause (you still need to call <c>DoAutoSpin()</c> to resume autospins)
        /// </summary>
        public void SetPauseAutospins(bool b) {
            _pauseAutospins = b;
            // Unpausing resumes at once if autospins remain.
            if (!_pauseAutospins && _autoSpinsCount != 0) {
                DoAutoSpin();
            }
        }

        /// <summary>
        /// The progressive minigame is not handled as a scatter game; the game starts it on its
        /// own.
        /// </summary>
        protected override bool IsScatterGame(SpinResponse response) {
            return base.IsScatterGame(response) && response.miniGameId != _progressiveGameId;
        }

        protected override void ScatterOnStartGame(int miniGameId) {
            if (miniGameId != _progressiveGameId) {
                base.ScatterOnStartGame(miniGameId);
            }
        }
    }
}
