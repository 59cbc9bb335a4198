using System;
using System.Collections.Generic;
using ReelsEngine.BaseGame.Config;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot {

    /// <summary>
    /// Class for games with additional bonus check <br />
    /// Example of additional logic: please look for ProgressiveReelsGame
    /// </summary>
    class ProgressiveBonusReelsGame : ProgressiveReelsGame {
        /// <summary>
        /// Delegate for checking server response to the contains something that need to activate bonus
        /// </summary>
        protected Func<List<ProgressiveState>, bool> IsProgressiveGameReceived;
        private bool _isBonusCheckEnabled;
        public ProgressiveBonusReelsGame(IGameConfig gameConfig, int progressiveGameId,
            int maxReSpinsQuantity,
            Func<List<ProgressiveState>, bool> progressiveChecker)
            : base(gameConfig, progressiveGameId, maxReSpinsQuantity) {
            IsProgressiveGameReceived = progressiveChecker;
        }

        /// <summary>
        /// The bonus check runs only in NextProcess reached after a request, so a reply is marked
        /// as bonus once per spin, not on re-entries from other paths.
        /// </summary>
        protected override void CreateGameLogic() {
            
            GameLogic.NextProcess.Entered += () => {
                if (_isBonusCheckEnabled && IsProgressiveGameReceived(currentResponse.ProgressiveStates)) {
                    currentResponse.IsBonus = true;
                }   
            };

            GameLogic.MakeRequest.Entered += () => _isBonusCheckEnabled = true;
            GameLogic.NextProcess.Exited += () => _isBonusCheckEnabled = false;
            // Handlers are added before the base sets up its logic, so they run ahead of handlers
            // the base attaches to the same states.
            base.CreateGameLogic();
        }
    }
}
