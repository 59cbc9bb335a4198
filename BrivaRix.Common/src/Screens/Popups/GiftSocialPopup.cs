/*
 * Asks the player to connect a social account to collect gifts. The popup closes with
 * ConnectToFacebook when the connect button is clicked and with Cancel on the close path. The
 * scene is loaded through the SceneResource attribute, and InitializeComponents finds the widgets
 * by id. OnInitialized then registers the connect button with the sound manager, hooks its click,
 * hides the FAQ button and writes the fixed title and lines. SetBonus can be called afterwards to
 * show a coin bonus on the connect button.
 */
using System;
using BrivaRix.Common.Utils;
using Slots.Common.Utils;
using Evtero;

namespace BrivaRix.Common.Screens.Popups
{
    [SceneResource("Popups/Social_features.object", ScreenConstructor.SharedCM)]
    public class GiftSocialPopup : Popup<BeSocialPopupResult> 
    {
        protected Evtero.SceneV2.Widgets.Button _faqBtn;
        protected Evtero.Scene.TextSceneObject _line0;
        protected Evtero.Scene.TextSceneObject _line1;
        protected Evtero.Scene.TextSceneObject _titleText;
        protected Evtero.SceneV2.Widgets.Button _fConnectBtn;
        protected Evtero.SceneV2.Widgets.Button _closeBtn;
        protected Evtero.Scene.TextSceneObject _bonus;
        protected Evtero.Scene.TextSceneObject _btnName;

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // The connect button is registered with the inherited _soundManager before its click
            // handler is added.
            _soundManager.Subscribe(_fConnectBtn);
            _fConnectBtn.Clicked += ConnectBtnOnClicked;
            _faqBtn.Hidden = true;

            _titleText.Text = "ALMOST THERE";
            _line0.Text = "Connect to Facebook";
            _line1.Text = "to collect your gifts.";
        }


        void ConnectBtnOnClicked()
        {
            DoClose(BeSocialPopupResult.ConnectToFacebook);
        }

        /// <summary>
        /// The close path returns Cancel instead of the base behaviour.
        /// </summary>
        protected override void OnClosePopupCliked()
        {
            DoClose(BeSocialPopupResult.Cancel);
        }

        /// <summary>
        /// Only a positive amount changes anything: it writes the bonus text and switches the
        /// button to the "up2" state. For 2500 the text is "+ $" followed by the formatted 2500 and
        /// " Bonus". Zero or a negative amount leaves the text and button state as the scene set
        /// them.
        /// </summary>
        public void SetBonus(Int64 facebookRewardCoins)
        {
            if (facebookRewardCoins > 0)
            {
                _bonus.Text = string.Format("+ ${0} Bonus", facebookRewardCoins.ToCommaSeparatedString());
                _fConnectBtn.PostStateMachineEvent(FacebookButtonState.WithBonus);
            }
        }

        /// <summary>
        /// These are the state event names for the connect button. Normal matches what
        /// FConnectBtn_Up posts, and WithBonus matches FConnectBtn_Up2.
        /// </summary>
        static class FacebookButtonState
        {
            public static readonly FastString Normal = FastString.Make("up");
            public static readonly FastString WithBonus = FastString.Make("up2");
        }

        public GiftSocialPopup(Evtero.Content.IContentManager contentManager)
        : base(contentManager, "Social_features.object")
        { }

        public void FConnectBtn_Up2()
        {
            _fConnectBtn.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>("up2"));
        }
        public void FConnectBtn_Up()
        {
            _fConnectBtn.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>("up"));
        }

        protected override void InitializeComponents()
        {
            _faqBtn = _sceneObject.FindById<Evtero.SceneV2.Widgets.Button>((Evtero.FastString)("FaqBtn"));
            _line0 = _sceneObject.FindById<Evtero.Scene.TextSceneObject>((Evtero.FastString)("line0"));
            _line1 = _sceneObject.FindById<Evtero.Scene.TextSceneObject>((Evtero.FastString)("line1"));
            _titleText = _sceneObject.FindById<Evtero.Scene.TextSceneObject>((Evtero.FastString)("TitleText"));
            _fConnectBtn = _sceneObject.FindById<Evtero.SceneV2.Widgets.Button>((Evtero.FastString)("FConnectBtn"));
            _closeBtn = _sceneObject.FindById<Evtero.SceneV2.Widgets.Button>((Evtero.FastString)("CloseBtn"));
            // bonus and BtnName are searched inside the connect button, so they are that button's
            // own text objects.
            _bonus = _fConnectBtn.FindById<Evtero.Scene.TextSceneObject>((Evtero.FastString)("bonus"));
            _btnName = _fConnectBtn.FindById<Evtero.Scene.TextSceneObject>((Evtero.FastString)("BtnName"));
            base.InitializeComponents();
        }
    }
}
