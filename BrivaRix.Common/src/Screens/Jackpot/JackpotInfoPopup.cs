/*
 * An information popup about the jackpot that closes through the base popup's close handler, both
 * from its let-play button and on back navigation.
 */
using Evtero;
using Evtero.Content;
using Evtero.SceneV2.Widgets;
using BrivaRix.Common.Screens.Popups;


namespace BrivaRix.Common.Screens.Jackpot
{
    [SceneResource(SCENE_FOLDER + "/" + SCENE_NAME, ScreenConstructor.SharedCM)]
    public partial class JackpotInfoPopup : Popup<Unit>
    {
        #region Private constants

        private const string SCENE_FOLDER = @"Jackpot/Info";
        private const string SCENE_NAME = @"SceneJackpotInfoPopup.object";

        #endregion

        #region Constructor
        public JackpotInfoPopup(IHierarchicContentManager contentManager)
            : base(SCENE_FOLDER, SCENE_NAME, contentManager)
        {
        }
        #endregion

        #region Private Methods
        protected override void OnInitialized()
        {
            base.OnInitialized();
            _letPlayBtn.Clicked += () =>
            {
                // Routes the click to the base close handler, the same path that back navigation
                // takes.
                base.OnClosePopupCliked();
            };
        }

        public override bool OnNavigateBack()
        {
            base.OnClosePopupCliked();
            // This returns true after closing, so the back action is reported as handled.
            return true;
        }
        #endregion
    }
}
