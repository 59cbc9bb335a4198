/*
 * Runs the rate-us prompt, logging an analytics event when it is shown and for each choice, then
 * closing with the matching CallToRatePopupResult. OnInitialized subscribes the three buttons to
 * click sounds, overwrites their labels and hooks their clicks. OnShow logs the display before the
 * base show, and the close button is handled through OnClosePopupCliked.
 */
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Evtero.Content;
using Evtero;

namespace BrivaRix.Common.Screens.Popups
{
	[SceneResourceAttribute(@"Popups/sceneRateUs.object", BrivaRix.Common.Screens.ScreenConstructor.SharedCM)]
	public class CallToRatePopup
		: Popup<CallToRatePopupResult>
	{
		// Components
		protected Evtero.Scene.TextSceneObject _titleText;
		protected Evtero.Scene.TextSceneObject _line1;
		protected Evtero.Scene.TextSceneObject _line0;
		protected Evtero.SceneV2.Widgets.Button _noThanksBtn;
		protected Evtero.SceneV2.Widgets.Button _laterBtn;
		protected Evtero.SceneV2.Widgets.Button _rateNowBtn;
		protected Evtero.SceneV2.Widgets.Button _closeBtn;
		protected Evtero.Scene.TextSceneObject _noThanksBtnBtnName;
		protected Evtero.Scene.TextSceneObject _laterBtnBtnName;
		protected Evtero.Scene.TextSceneObject _rateNowBtnBtnName;

		protected override void OnInitialized()
		{
			base.OnInitialized();
			_soundManager.Subscribe(_rateNowBtn);
			_soundManager.Subscribe(_noThanksBtn);
			_soundManager.Subscribe(_laterBtn);
			// These assignments replace whatever label text the scene file carries for the three
			// buttons.
			_rateNowBtnBtnName.Text = "RATE US!";
			_noThanksBtnBtnName.Text = "NO, THANKS";
			_laterBtnBtnName.Text = "LATER";
			// Each handler logs its analytics event before DoClose, so the event is recorded ahead
			// of whatever the close triggers.
			_rateNowBtn.Clicked += () => { Slots.Common.Analytics.Analytics.Instance.RateUsPopupRateClicked(); DoClose(CallToRatePopupResult.RateNow); };
			_noThanksBtn.Clicked += () => { Slots.Common.Analytics.Analytics.Instance.RateUsPopupNoThanksClicked(); DoClose(CallToRatePopupResult.No); };
			_laterBtn.Clicked += () => { Slots.Common.Analytics.Analytics.Instance.RateUsPopupLaterClicked(); DoClose(CallToRatePopupResult.Later); };
		}

		public override void OnShow()
		{
			Slots.Common.Analytics.Analytics.Instance.RateUsPopupShown();
			base.OnShow();
		}

		/// <summary>
		/// Closing with the close button counts the same as choosing later, in both the analytics
		/// call and the result.
		/// </summary>
		protected override void OnClosePopupCliked()
		{
			Slots.Common.Analytics.Analytics.Instance.RateUsPopupLaterClicked();
			DoClose(CallToRatePopupResult.Later);
		}
		
		public CallToRatePopup(IContentManager contentManager)
			: base(contentManager, "sceneRateUs.object")
		{
		}
	
		// Motions
		public void RateNowBtn_Up()
		{
			// Posts the up event to the rate button's state machine; RateNowBtn_Dis below posts
			// dis in the same way.
			_rateNowBtn.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>("up"));
		}
	
		public void RateNowBtn_Dis()
		{
			_rateNowBtn.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>("dis"));
		}
	
		protected override void InitializeComponents()
		{
			_titleText = _sceneObject.FindById<Evtero.Scene.TextSceneObject>("TitleText");
			_line1 = _sceneObject.FindById<Evtero.Scene.TextSceneObject>("line1");
			_line0 = _sceneObject.FindById<Evtero.Scene.TextSceneObject>("line0");
			_noThanksBtn = _sceneObject.FindById<Evtero.SceneV2.Widgets.Button>("NoThanksBtn");
			_laterBtn = _sceneObject.FindById<Evtero.SceneV2.Widgets.Button>("LaterBtn");
			_rateNowBtn = _sceneObject.FindById<Evtero.SceneV2.Widgets.Button>("RateNowBtn");
			_closeBtn = _sceneObject.FindById<Evtero.SceneV2.Widgets.Button>("CloseBtn");
			// All three buttons name their label BtnName, so each lookup is scoped to its own
			// button.
			_noThanksBtnBtnName = _noThanksBtn.FindById<Evtero.Scene.TextSceneObject>("BtnName");
			_laterBtnBtnName = _laterBtn.FindById<Evtero.Scene.TextSceneObject>("BtnName");
			_rateNowBtnBtnName = _rateNowBtn.FindById<Evtero.Scene.TextSceneObject>("BtnName");
			base.InitializeComponents();
		}
	}
}
