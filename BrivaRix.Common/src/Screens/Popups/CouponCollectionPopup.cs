/*
 * Shows a coupon reward of coins with an optional total-rewards status label, and closes with true
 * when collect is pressed. Init writes the coin amount and hides the label. InitTrs writes the
 * multiplier and shows the label in the state matching the status, but only when the multiplier is
 * above 1. Because Init posts hide_trs, calling InitTrs after Init leaves the label visible, while
 * the reverse order hides it again. The motion methods post individual label or button states by
 * name.
 */
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using BrivaRix.Common.Managers.TotalRewardSocial;
using BrivaRix.Common.Utils;
using Slots.Common.Utils;
using System.Collections.Generic;
using Evtero.Content;
using Evtero;
using System.Globalization;

namespace BrivaRix.Common.Screens.Popups
{
	[SceneResourceAttribute(@"Popups/sceneCouponCollection.object", BrivaRix.Common.Screens.ScreenConstructor.SharedCM)]
	public class CouponCollectionPopup
			: Popup<System.Boolean>
	{
		// Components
		protected Evtero.Scene.SceneObject _tRLabel;
		protected Evtero.Scene.TextSceneObject _line1;
		protected Evtero.Scene.TextSceneObject _titleText;
		protected Evtero.Scene.TextSceneObject _line0;
		protected Evtero.SceneV2.Widgets.Button _collectBtn;
		protected Evtero.SceneV2.Widgets.Button _closeBtn;
		protected Evtero.Scene.TextSceneObject _coinsText;
		protected Evtero.Scene.TextSceneObject _multiplierText;
		protected Evtero.Scene.TextSceneObject _btnName;
		protected IReadOnlyCollection<Evtero.Scene.TextSceneObject> _tRLabelStatusText;

		protected override void OnInitialized()
		{
			base.OnInitialized();
			_soundManager.Subscribe(_collectBtn);
			// Collect closes the popup with true, and no other button handler is attached here.
			_collectBtn.Clicked += CollectBtnOnClicked;
		}

		private void CollectBtnOnClicked()
		{
			DoClose(true);
		}

		public void Init(double coins)
		{
			_coinsText.Text = coins.ToCommaSeparatedString();
			_tRLabel.PostStateMachineEvent("hide_trs");
		}

		public void InitTrs(double multiplier, TrsStatusType status)
		{
			// Invariant culture keeps a dot as the decimal mark in any locale: 1.5 prints "1.5"
			// and 2.0 prints "2".
			_multiplierText.Text = multiplier.ToString(CultureInfo.InvariantCulture);
			// A multiplier of exactly 1.0 or lower still writes the text but leaves the label in
			// its current state.
			if (multiplier > 1.0)
			{
				_tRLabel.PostStateMachineEvent(TotalRewardSocial.TrsStatusToStateConverter.ToStateString(status));
			}
		}

		public CouponCollectionPopup(IContentManager contentManager)
			: base(contentManager, "sceneCouponCollection.object")
		{
		}
	
		// Motions
		public void TRLabel_HideTrs()
		{
			// Each motion method posts one fixed event name to the label's state machine; hide_trs
			// is also the event Init sends.
			_tRLabel.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>("hide_trs"));
		}
	
		public void TRLabel_Platinum()
		{
			_tRLabel.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>("platinum"));
		}
	
		public void TRLabel_Diamond()
		{
			_tRLabel.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>("diamond"));
		}
	
		public void TRLabel_Gold()
		{
			_tRLabel.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>("gold"));
		}
	
		public void TRLabel_RoyalDiamond()
		{
			_tRLabel.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>("royal_diamond"));
		}
	
		public void TRLabel_Silver()
		{
			_tRLabel.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>("silver"));
		}
	
		public void TRLabel_Bronze()
		{
			_tRLabel.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>("bronze"));
		}
	
		public void TRLabel_Default()
		{
			_tRLabel.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>("default"));
		}
	
		public void TRLabel_BlackDiamond()
		{
			_tRLabel.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>("black_diamond"));
		}
	
		public void CollectBtn_Up()
		{
			_collectBtn.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>("up"));
		}
	
		public void CollectBtn_Dis()
		{
			_collectBtn.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>("dis"));
		}
	
		protected override void InitializeComponents()
		{
			_tRLabel = _sceneObject.FindById<Evtero.Scene.SceneObject>("TRLabel");
			_line1 = _sceneObject.FindById<Evtero.Scene.TextSceneObject>("line1");
			_titleText = _sceneObject.FindById<Evtero.Scene.TextSceneObject>("TitleText");
			_line0 = _sceneObject.FindById<Evtero.Scene.TextSceneObject>("line0");
			_collectBtn = _sceneObject.FindById<Evtero.SceneV2.Widgets.Button>("CollectBtn");
			_closeBtn = _sceneObject.FindById<Evtero.SceneV2.Widgets.Button>("CloseBtn");
			// CoinsText and MultiplierText are searched under TRLabel, so TRLabel must be found
			// first. FindAllById collects every StatusText node under it, not just the first one.
			_coinsText = _tRLabel.FindById<Evtero.Scene.TextSceneObject>("CoinsText");
			_multiplierText = _tRLabel.FindById<Evtero.Scene.TextSceneObject>("MultiplierText");
			_btnName = _collectBtn.FindById<Evtero.Scene.TextSceneObject>("BtnName");
			_tRLabelStatusText = _tRLabel.FindAllById<Evtero.Scene.TextSceneObject>("StatusText");
			base.InitializeComponents();
		}
	}
}
