/*
 * Footer without line buttons that also has a total-win label. SetActiveFreeSpinsTexts swaps the
 * total-win name and value with the per-spin win name and value. The constructor starts with the
 * per-spin layout and a total of "0".
 */
using Evtero;
using Slots.Common;
using Evtero.Scene;
using Plugin.Common.Slot.Slot;

namespace Plugin.Common.Slot.Footer
{
	class FooterWithTotalWinWithoutLines : FooterWithoutLines
	{
		const string TOTAL_WIN_NAME = "total_win_name";
		const string WIN_NAME = "win_name";
		const string TOTAL_WIN_TEXT = "total_win_text";

		public TextSceneObject TotalWinText { get; private set; }

		readonly TextSceneObject _totalWinName;
		readonly TextSceneObject _winName;

		public FooterWithTotalWinWithoutLines(SceneObject footerSceneObject, bool autoSpinEnabled, bool maxBetEnabled, IEventAggregator eventAggregator)
			: base(footerSceneObject, autoSpinEnabled, maxBetEnabled, eventAggregator)
		{
			// Labels are found by breadth-first search of the footer scene using the ids above.
			_totalWinName = this.Scene.BFSearch<TextSceneObject>(TOTAL_WIN_NAME);
			_winName = this.Scene.BFSearch<TextSceneObject>(WIN_NAME);

			TotalWinText = this.Scene.BFSearch<TextSceneObject>(TOTAL_WIN_TEXT);

			TotalWinText.Text = "0";

			SetActiveFreeSpinsTexts(false);
		}

		public void SetActiveFreeSpinsTexts(bool enable)
		{
			Utils.SetVisibility(_totalWinName, enable);
			Utils.SetVisibility(TotalWinText, enable);

			// The per-spin win label and value are visible exactly when the total-win pair is
			// hidden.
			Utils.SetVisibility(_winName, !enable);
			Utils.SetVisibility(_textWin, !enable);
		}
	}
}
