/*
 * Deposit box popup that turns its caller's calls into scene state events and formatted texts, and
 * turns back navigation, close clicks and unlock clicks into ClosePressed and BuyPressed. The
 * unlock click is hooked in OnInitialized, so the fields found by the other part of the class must
 * already be set by then.
 */
using System;
using BrivaRix.Common.Screens.Popups;
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Slots.Common.Utils;

namespace BrivaRix.Common.Screens.DepositBox
{
	[SceneResource ("DepositBoxScreen/scene.object", ScreenConstructor.SharedCM)]
	public partial class DepositBoxScreen : Popup
	{
		public event Action ClosePressed;

		public event Action BuyPressed;

		public void ToMaxedOutState()
		{
			// Posts to the whole scene object's state machine; Root_MaxedOutPopup posts the same
			// name to the root child's machine instead.
			_sceneObject.StateMachine.PostEvent (new ParamEvent<FastString> (FastString.Make ("maxed_out_popup")));
		}

		public void ToNormalState()
		{
			_sceneObject.StateMachine.PostEvent (new ParamEvent<FastString> (FastString.Make ("saved_popup")));
		}

		public void SetBalance (double balance)
		{
			_coinsAmountTxt.Text = string.Format ("@{0}", balance.ToCommaSeparatedString());
		}

		public void SetCost(double cost)
		{
			// Cost keeps its fractional part in the text, unlike the balance.
			_unlockTxt.Text = string.Format ("Unlock Now for ${0}", cost.ToCommaSeparatedStringWithFractional());
		}

        public void SetStatusPoints(int statusPoints)
		{
            _statusPointsTxt.Text = string.Format("Purchase Bonus: {0} Status Points", statusPoints.ToCommaSeparatedString());
		}

        public DepositBoxScreen(IHierarchicContentManager contentManager)
			: base("DepositBoxScreen", "scene.object", contentManager)
		{
        }

        public override bool OnNavigateBack()
		{
			this.ClosePressed.SafeInvoke();
			// True marks back navigation as handled here, with the reaction left to ClosePressed
			// subscribers.
			return true;
		}

		protected override void OnInitialized()
		{
			base.OnInitialized();
			_unlockBtn.Clicked += () => BuyPressed.SafeInvoke();
		}
		protected override void OnClosePopupCliked()
		{
			ClosePressed.SafeInvoke();
		}	

	    public DepositBoxScreen(IContentManager contentManager)
	        : base(contentManager, "scene.object")
	    {
	    }

	    public void Root_SavedPopup()
	    {
	        _root.StateMachine.PostEvent(new ParamEvent<FastString>(("saved_popup")));
	    }

	    public void Root_MaxedOutPopup()
	    {
	        _root.StateMachine.PostEvent(new ParamEvent<FastString>(("maxed_out_popup")));
	    }
	}
}
