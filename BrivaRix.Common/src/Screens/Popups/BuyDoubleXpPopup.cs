/*
 * Fills and wires the double-XP purchase popup loaded from the shared scene object.
 * InitializeComponents resolves scene nodes by id, OnInitialized turns a click on the collect
 * button into the BuyDoubleXpClicked event, and Initialize writes the status-points bonus,
 * duration and price into those nodes, so Initialize needs the lookups done first. The result type
 * is Boolean, but this class reports the buy click through the event and does not close the popup
 * itself.
 */
using BrivaRix.Common.Utils;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Slots.Common.Lobby.Model.Payments;
using Slots.Common.Utils;
using Evtero.Content;
using Evtero;


namespace BrivaRix.Common.Screens.Popups
{
	[SceneResourceAttribute(@"Popups/sceneDoubleXpLevelUpFaster.object", BrivaRix.Common.Screens.ScreenConstructor.SharedCM)]
	public class BuyDoubleXpPopup
		: Popup<System.Boolean>
	{
		// Components
		protected Evtero.Scene.SceneObject _tRS;
		protected Evtero.Scene.TextSceneObject _priceText;
		protected Evtero.Scene.TextSceneObject _timeText;
		protected Evtero.Scene.TextSceneObject _line2;
		protected Evtero.Scene.TextSceneObject _line0;
		protected Evtero.Scene.TextSceneObject _titleText0;
		protected Evtero.SceneV2.Widgets.Button _collectBtn;
		protected Evtero.SceneV2.Widgets.Button _closeBtn;
		protected Evtero.Scene.TextSceneObject _statusPointsText;
		protected Evtero.Scene.TextSceneObject _btnName;
		
		/// <summary>
		/// Occured when user clicks on Collect button
		/// </summary>
		public event System.Action BuyDoubleXpClicked;
		
		public void Initialize(XPMultiplierCurrencyInfo costInfo, int statusPoints)
		{
			// Only a positive statusPoints value shows the panel; zero or a negative value hides it.
			_tRS.PostStateMachineEvent(statusPoints > 0 ? "trs_on" : "trs_off");
			_statusPointsText.Text = string.Format("Purchase bonus: {0} Status Points", statusPoints.ToCommaSeparatedString());
			_btnName.Text = "BUY";
			// Whole hours are shown in hours and anything else in minutes: 120 gives "2 Hours",
			// while 90 gives "90 Minutes" because 90 % 60 is 30.
			if(costInfo.durationInMinutes % 60 == 0)
			{
				_timeText.Text = string.Format("{0} Hours", costInfo.durationInMinutes / 60);
			}
			else
			{
				_timeText.Text = string.Format("{0} Minutes", costInfo.durationInMinutes);
			}
			
			// F2 always prints two decimals, so a cost of 5 reads "$5.00" and 4.99 reads "$4.99".
			_priceText.Text = string.Format("${0:F2}", costInfo.cost);
		}

		protected override void OnInitialized()
		{
			base.OnInitialized();
			_collectBtn.Clicked += () => { BuyDoubleXpClicked(); };
		}
		
		public BuyDoubleXpPopup(IContentManager contentManager)
			: base(contentManager, "sceneDoubleXpLevelUpFaster.object")
		{
		}
	
		// Motions
		public void TRS_TrsOn()
		{
			// Posts the same trs_on event that Initialize sends for positive status points, but
			// builds it directly as a FastString ParamEvent on the state machine.
			_tRS.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>("trs_on"));
		}
	
		public void TRS_TrsOff()
		{
			_tRS.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>("trs_off"));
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
			_tRS = _sceneObject.FindById<Evtero.Scene.SceneObject>("TRS");
			_priceText = _sceneObject.FindById<Evtero.Scene.TextSceneObject>("PriceText");
			_timeText = _sceneObject.FindById<Evtero.Scene.TextSceneObject>("TimeText");
			_line2 = _sceneObject.FindById<Evtero.Scene.TextSceneObject>("line2");
			_line0 = _sceneObject.FindById<Evtero.Scene.TextSceneObject>("line0");
			_titleText0 = _sceneObject.FindById<Evtero.Scene.TextSceneObject>("TitleText0");
			_collectBtn = _sceneObject.FindById<Evtero.SceneV2.Widgets.Button>("CollectBtn");
			_closeBtn = _sceneObject.FindById<Evtero.SceneV2.Widgets.Button>("CloseBtn");
			// StatusPointsText is searched under the TRS node and BtnName under the collect
			// button, so both parents must be assigned before these two lookups.
			_statusPointsText = _tRS.FindById<Evtero.Scene.TextSceneObject>("StatusPointsText");
			_btnName = _collectBtn.FindById<Evtero.Scene.TextSceneObject>("BtnName");
			base.InitializeComponents();
		}
	}
}
