/*
 * Footer without line buttons that adds a total-win text for free spins. The constructor finds the
 * total-win name, win name and total-win value texts by breadth-first search. It then sets the
 * value to 0 and starts in the non-free-spin layout.
 */
using Evtero;
using Evtero.Scene;
using Plugin.Common.Slot.Footer;
using ReelsEngine.BaseGame.GameStateMachine;

namespace Plugin.Common.Slot.Slot {
    class FooterWithTotalWin : FooterWithoutLines {
        public readonly TextSceneObject TotalWinText;
        private readonly TextSceneObject _totalWinName;
        private readonly TextSceneObject _winName;

        public FooterWithTotalWin(SceneObject footerSceneObject, bool autoSpinEnabled, bool maxBetEnabled,
            Slots.Common.IEventAggregator eventAggregator)
            : base(footerSceneObject, autoSpinEnabled, maxBetEnabled, eventAggregator) {

            _totalWinName = Scene.BFSearch<TextSceneObject>("total_win_name");
            _winName = Scene.BFSearch<TextSceneObject>("win_name");
            TotalWinText = Scene.BFSearch<TextSceneObject>("total_win_text");

            TotalWinText.Text = "0";
            SetActiveFreeSpinsTexts(false);
        }


        /// <summary>
        /// Swaps the two label sets. True shows the total-win name and value and hides the win name
        /// and the base footer's win text; false does the opposite.
        /// </summary>
        public void SetActiveFreeSpinsTexts(bool enable) {
            Utils.SetVisibility(_totalWinName, enable);
            Utils.SetVisibility(TotalWinText, enable);
            Utils.SetVisibility(_winName, !enable);
            Utils.SetVisibility(_textWin, !enable);
        }
    }
}
