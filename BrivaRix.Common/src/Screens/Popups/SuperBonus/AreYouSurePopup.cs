/*
 * Shows a confirmation popup for a super bonus respin that displays a maximum win and a price, and
 * resolves with a bool result. The constructor stores both values. InitializeComponents binds the
 * scene elements by id. OnInitialized then reports the popup's appearance to analytics and the
 * event stream, fills the texts and wires the two buttons. Spin Now closes the popup with true,
 * the close handler posts click events, and Dispose removes both handlers.
 */
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Widgets;
using Slots.Common.Analytics;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Utils;


namespace BrivaRix.Common.Screens.Popups.SuperBonus
{
    #region Class : AreYouSurePopup
    [SceneResource("Popups/sceneSuperBonusAreYouSure.object", ScreenConstructor.SharedCM)]
    public sealed class AreYouSurePopup : Popup<bool>
    {
        //*****************************************************

        private readonly double _maxWin;
        private readonly double _sbrPrice;

        protected TextSceneObject _titleText0;
        protected TextSceneObject _forOnlyTxt;
        protected TextSceneObject _line0;
        protected SceneObject _caesarCoin;
        protected TextSceneObject _coins_amount;
        protected Button _spinNowBtn;
        protected Button _closeBtn;
        protected TextSceneObject _btnName;

        //*****************************************************

        public AreYouSurePopup(IContentManager popupContentManager, double maxWin, double sbrPrice) : this(popupContentManager)
        {
            _maxWin = maxWin;
            _sbrPrice = sbrPrice;
        }

        //*****************************************************

        protected override void OnInitialized()
        {
            base.OnInitialized();

            Analytics.Instance.SBR_AreYouSurePopup();
            EventStream.PostEvent(new SBR_EventInfo(SBR_EventName.ContinuePopupAppeared, Respin_dialog_action_id.open, Respin_dialog_type_id.repeat));

            // The maximum win is formatted with ToCommaSeparatedString and prefixed with a single
            // space.
            _coins_amount.Text = " " + _maxWin.ToCommaSeparatedString();
            // Called after the amount text is set, so any layout it derives from _coins_amount
            // sees the final string.
            Screen.ChangeCoinPosition(_caesarCoin, _caesarCoin.Model.Position, _coins_amount);

            // The scene's own text serves as the format template, so its placeholder is used up: a
            // template "For only {0}" with price 5 becomes "For only 5", and a second call would
            // find no placeholder left to fill.
            _forOnlyTxt.Text = string.Format(_forOnlyTxt.Text, _sbrPrice);

            _closeBtn.Clicked += _closeBtn_Clicked;
            _spinNowBtn.Clicked += _spinNowButton_Clicked;
        }

        /// <summary>
        /// Reports the choice to analytics and the event stream before DoClose(true) resolves the
        /// popup with true.
        /// </summary>
        private void _spinNowButton_Clicked()
        {
            Analytics.Instance.SBR_AreYouSurePopup_SpinNow();
            EventStream.PostEvent(new SBR_EventInfo(SBR_EventName.ActionButtonClicked, Respin_dialog_action_id.spin_now, Respin_dialog_type_id.repeat));
            DoClose(true);
        }

        /// <summary>
        /// Posts the close-click records to analytics and the event stream.
        /// </summary>
        private void _closeBtn_Clicked()
        {
            Analytics.Instance.SBR_AreYouSurePopup_Close();
            EventStream.PostEvent(new SBR_EventInfo(SBR_EventName.CloseButtonClicked, Respin_dialog_action_id.close, Respin_dialog_type_id.repeat));
        }

        /// <summary>
        /// Detaches the two handlers that OnInitialized attached, after the base dispose has run.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            _spinNowBtn.Clicked -= _spinNowButton_Clicked;
            _closeBtn.Clicked -= _closeBtn_Clicked;
        }
        #region Constructor

        //*****************************************************

        public AreYouSurePopup(IContentManager contentManager)
            : base(contentManager, "sceneSuperBonusAreYouSure.object")
        { }

        //*****************************************************
        #endregion

        protected override void InitializeComponents()
        {
            _titleText0 = _sceneObject.FindById<TextSceneObject>("TitleText0");
            _forOnlyTxt = _sceneObject.FindById<TextSceneObject>("ForOnlyTxt");
            _line0 = _sceneObject.FindById<TextSceneObject>("line0");
            _caesarCoin = _sceneObject.FindById<SceneObject>("caesarCoin");
            _coins_amount = _sceneObject.FindById<TextSceneObject>("coins_amount");
            _spinNowBtn = _sceneObject.FindById<Button>("SpinNowBtn");
            _closeBtn = _sceneObject.FindById<Button>("CloseBtn");
            _btnName = _spinNowBtn.FindById<TextSceneObject>("BtnName");

            base.InitializeComponents();
        }

        //*****************************************************
    } // class AreYouSurePopup

    #endregion
}
