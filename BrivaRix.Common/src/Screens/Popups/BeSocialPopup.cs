/*
 * This popup asks the user to connect a social network account and returns one of three
 * BeSocialPopupResult values. Connect returns ConnectToFacebook, the FAQ button returns Why, and
 * closing returns Cancel. SetBonus can switch the connect button to the "up2" state, which shows a
 * coin reward. The button states are named in FacebookButtonState, and the same "up" and "up2" ids
 * are also posted by FConnectBtn_Up and FConnectBtn_Up2.
 */
using BrivaRix.Common.Screens.SceneConstructors;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.Exceptions;
using Slots.Common.Utils;

namespace BrivaRix.Common.Screens.Popups
{
    // Social_features.object
	[SceneResource(@"Popups/Social_features.object", ScreenConstructor.SharedCM)]

	public class BeSocialPopup : Popup<BeSocialPopupResult>
	{
        protected override void OnInitialized()
        {
            base.OnInitialized();

            _soundManager.Subscribe(_fConnectBtn);
            _soundManager.Subscribe(_faqBtn);

            _fConnectBtn.Clicked += ConnectBtnOnClicked;
            _faqBtn.Clicked += FaqBtnOnClicked;
        }

	    private void FaqBtnOnClicked()
	    {
	        DoClose(BeSocialPopupResult.Why);
	    }

	    private void ConnectBtnOnClicked()
	    {
	        DoClose(BeSocialPopupResult.ConnectToFacebook);
	    }
	
	    /// <summary>
	    /// This override makes the close path return Cancel instead of the base behaviour.
	    /// </summary>
	    protected override void OnClosePopupCliked()
	    {
	        DoClose(BeSocialPopupResult.Cancel);
	    }

	    /// <summary>
	    /// Only a positive reward changes the popup. For 1500, the bonus text reads "+ $" followed
	    /// by 1500 as formatted by ToCommaSeparatedString, then " Bonus", and the button moves to
	    /// "up2". With zero or a negative value, the text and state are left as they are.
	    /// </summary>
	    public void SetBonus(long facebookRewardCoins)
	    {
	        if (facebookRewardCoins > 0) {
                _bonus.Text = string.Format("+ ${0} Bonus", facebookRewardCoins.ToCommaSeparatedString());
	            _fConnectBtn.PostStateMachineEvent(FacebookButtonState.WithBonus);
	        }
	    }

        public BeSocialPopup(IContentManager contentManager) : base(contentManager, "Social_features.object"){}
        
		/// <summary>
		/// Both methods build the state id by appending to FastString.Empty. They post the same ids
		/// that FacebookButtonState holds as WithBonus and Normal.
		/// </summary>
		public void FConnectBtn_Up2() { _fConnectBtn.StateMachine.PostEvent(new ParamEvent< FastString >(FastString.Empty + "up2")); }
		public void FConnectBtn_Up() { _fConnectBtn.StateMachine.PostEvent(new ParamEvent< FastString >(FastString.Empty + "up")); }
        
        protected Button _faqBtn;
        protected TextSceneObject _line0;
        protected TextSceneObject _line1;
        protected TextSceneObject _titleText;
        protected Button _fConnectBtn;
        protected Button _closeBtn;
        protected TextSceneObject _bonus;
        protected TextSceneObject _btnName;
        
        protected override void InitializeComponents()
        {
		    _faqBtn = _sceneObject.FindById< Button >(@"FaqBtn");
		    _line0 = _sceneObject.FindById< TextSceneObject >(@"line0");
		    _line1 = _sceneObject.FindById< TextSceneObject >(@"line1");
		    _titleText = _sceneObject.FindById< TextSceneObject >(@"TitleText");
		    _fConnectBtn = _sceneObject.FindById< Button >(@"FConnectBtn");
		    _closeBtn = _sceneObject.FindById< Button >(@"CloseBtn");
		    // The bonus label and BtnName are children of the connect button, so they are looked
		    // up on it after it has been found.
		    _bonus = _fConnectBtn.FindById< TextSceneObject >(@"bonus");
		    _btnName = _fConnectBtn.FindById< TextSceneObject >(@"BtnName");
            base.InitializeComponents();
        }
	
		/// <summary>
		/// Holds the connect button's state ids, made once as FastString values.
		/// </summary>
		private static class FacebookButtonState
		{
			internal static readonly FastString Normal = FastString.Make("up");
			internal static readonly FastString WithBonus = FastString.Make("up2");
		}
	}
}
