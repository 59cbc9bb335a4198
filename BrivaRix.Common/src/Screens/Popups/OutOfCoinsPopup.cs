/*
 * A popup that loads its scene, finds its texts and buttons by id, and closes with
 * OutOfCoinsPopupResult.BuyCoins when the buy button is clicked. InitializeComponents fills the
 * fields before the base setup runs. OnInitialized uses _buyCoinsBtn, so the lookup must already
 * have happened.
 */
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;


namespace BrivaRix.Common.Screens.Popups
{
    [SceneResource("Popups/sceneRunningOutOfCoins.object", ScreenConstructor.SharedCM)]
    public class OutOfCoinsPopup : Popup<OutOfCoinsPopupResult>
    {
        protected override void OnInitialized()
        {
            base.OnInitialized();
            // The close button is subscribed to sound by the base class; only the buy button needs
            // it here.
            _soundManager.Subscribe(_buyCoinsBtn);
            _buyCoinsBtn.Clicked += BuyCoinsBtnOnClicked;
        }

        private void BuyCoinsBtnOnClicked()
        {
            // BuyCoins is the only result value this class sets itself.
            DoClose(OutOfCoinsPopupResult.BuyCoins);
        }

        public OutOfCoinsPopup(IContentManager contentManager)
            : base(contentManager, "sceneRunningOutOfCoins.object")
        { }

        /// <summary>
        /// Looked up before base.InitializeComponents, matching the other popups.
        /// </summary>
        protected override void InitializeComponents()
        {
            _titleText = _sceneObject.FindById<TextSceneObject>("TitleText");
            _line1 = _sceneObject.FindById<TextSceneObject>("line1");
            _line0 = _sceneObject.FindById<TextSceneObject>("line0");
            _buyCoinsBtn = _sceneObject.FindById<Button>("BuyCoinsBtn");
            _closeBtn = _sceneObject.FindById<Button>("CloseBtn");

            base.InitializeComponents();
        }

        /// <summary>
        /// These fields stay null until InitializeComponents looks them up by id in the scene.
        /// </summary>
        protected TextSceneObject _titleText;
        protected TextSceneObject _line1;
        protected TextSceneObject _line0;
        protected Button _buyCoinsBtn;
        protected Button _closeBtn;
        
        
    }
}
