/*
 * Extends the paytable popup so that its page numbered PagesCount shows one lock marker per
 * possible line. Markers for lines the player has are set to unlocked, and the rest to locked.
 */
namespace BrivaRix.Common.Screens.Popups {
	using Evtero;
	using Evtero.Content;
	using Evtero.Scene;
	using Utils;

	internal class PaytableWithLocks : Paytable {
		private readonly int _linesCount;
		private readonly int _maxLinesCount;

		public PaytableWithLocks(IContentManager contentManager, int availableLinesCount, int maxLinesCount) : base(contentManager) {
			_linesCount = availableLinesCount;
			_maxLinesCount = maxLinesCount;
		}

		protected override void UpdatePage(int pageIndex) {
			base.UpdatePage(pageIndex);

			// Only the page whose index equals PagesCount carries the lock markers, and every
			// other page keeps the base behaviour.
			if (pageIndex == PagesCount) {
				for (var i = 0; i < _maxLinesCount; i++) {
					// Markers are numbered from 1. For example, with 10 max lines and 7 available,
					// lock1 to lock7 get "unlock" and lock8 to lock10 get "lock".
					_page.FindById<SceneObject>(FastString.Make(string.Format("lock{0}", (i + 1)))).PostStateMachineEvent(i < _linesCount ? "unlock" : "lock");
				}
			}
		}
	}
}
