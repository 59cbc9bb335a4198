/*
 * Pages through a paytable scene with back and next buttons and closes when the back-to-game
 * button is pressed. Pages are indexed from the start index in NameConvention up to a last index
 * derived from the number of child states in the page object's state machine. Every page change
 * goes through UpdatePage, which clamps the index, switches the page state and enables or disables
 * the two arrow buttons. Listeners on Show are told each time the popup is shown and are dropped
 * on dispose.
 */
using System;
using Evtero.Content;
using Evtero.Input;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Evtero;
using Plugin.Common.NameConventions;
using BrivaRix.Common.Utils;


namespace BrivaRix.Common.Screens.Popups
{
    public class Paytable : InnerPopup<Unit>
    {
        public event Action Show;

        public Paytable(IContentManager contentManager)
            : this(contentManager, NameConvention.Paytable.Path) {}

        private readonly int _startPageIndex = NameConvention.Paytable.StartPageIndex;

        private const string UP_STATE = "up";
        private const string DIS_STATE = "dis";

        /// <summary>
        /// Used when the page object, its state machine or its child list is missing.
        /// </summary>
        private const int DEFAULT_PAGES_COUNT = 4;

        public Paytable(IContentManager contentManager, string scenePath)
            : base(contentManager, scenePath) { }

        public override void OnShow()
        {
            Show.SafeInvoke();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            Show = null;
        }

        protected int PagesCount
        {
            get
            {
                if (_page != null && _page.StateMachine != null && _page.StateMachine.Children != null)
                {
                    return _page.StateMachine.Children.Count;
                }

                return DEFAULT_PAGES_COUNT;
            }
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            _currentPageIndex = NameConvention.Paytable.StartPageIndex;
            // Last index = count - 1 + start. For example, 4 pages with start 1 gives pages 1 to
            // 4, and with start 0 gives 0 to 3. It must be set before the first UpdatePage, which
            // clamps against it.
            _lastPageIndex = PagesCount - (1 - _startPageIndex);

            _backBtn.TouchUp += (o, touch, upTouch) =>
                {
                    // The index is moved first and clamped afterwards by UpdatePage, which writes
                    // the clamped value back.
                    _currentPageIndex--;
                    UpdatePage(_currentPageIndex);
                };

            _nextBtn.TouchUp += (o, touch, upTouch) =>
                {
                    _currentPageIndex++;
                    UpdatePage(_currentPageIndex);
                };

            UpdatePage(_currentPageIndex);

            _backToGameBtn.TouchUp += (o, touch, upTouch) =>
                {
                    // Closes with Unit.Nothing because this popup carries no real result.
                    DoClose(Unit.Nothing);
                };
        }

        protected virtual void UpdatePage(int pageIndex)
        {
            // Out-of-range requests snap to the nearest end; with last index 3, a request for 5
            // shows page 3.
            if (pageIndex < _startPageIndex)
            {
                pageIndex = _startPageIndex;
            }
            else if (pageIndex > _lastPageIndex)
            {
                pageIndex = _lastPageIndex;
            }

            // The page state name is the PageStates format string filled with the index.
            _page.PostStateMachineEvent(string.Format(NameConvention.Paytable.PageStates, pageIndex));

            // At either end the matching arrow shows its "dis" state and stops taking touches, so
            // taps can't push the index past the range.
            _backBtn.PostStateMachineEvent(pageIndex > _startPageIndex ? UP_STATE : DIS_STATE);
            _nextBtn.PostStateMachineEvent(pageIndex < _lastPageIndex ? UP_STATE : DIS_STATE);

            _backBtn.IsTouchable = pageIndex > _startPageIndex;
            _nextBtn.IsTouchable = pageIndex < _lastPageIndex;

            _currentPageIndex = pageIndex;
        }

        protected override void InitializeComponents()
        {
            _page = _sceneObject.FindById<SceneObject>(FastString.Make(NameConvention.Paytable.PageObject));
            _nextBtn = _sceneObject.FindById<Button>(FastString.Make(NameConvention.Paytable.NextButton));
            _backBtn = _sceneObject.FindById<Button>(FastString.Make(NameConvention.Paytable.BackButton));
            _backToGameBtn = _sceneObject.FindById<Button>(FastString.Make(NameConvention.Paytable.BackToGameButton));
        }

        private int _lastPageIndex;
        private int _currentPageIndex;
        protected SceneObject _page;

        private Button _nextBtn;
        private Button _backBtn;

        private Button _backToGameBtn;
    }
}
