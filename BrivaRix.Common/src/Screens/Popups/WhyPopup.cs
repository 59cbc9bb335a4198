/*
 * Explains social connection. After the scene parts are found, OnInitialized makes the connect
 * button close the popup with ConnectToSocial. It also builds a horizontally scrolling area inside
 * the "Slider" object from a second scene file. SetBonus chooses the connect button's look: a
 * positive reward shows the bonus text and the "up2" state, anything else shows "up".
 */
namespace BrivaRix.Common.Screens.Popups
{
	using Evtero;
	using Evtero.Events;
	using Evtero.MVC;
	using Evtero.Scene;
	using Evtero.SceneV2.Resource;
	using Evtero.SceneV2.Widgets;
	using Slots.Common.Utils;
	using Evtero.Content;
	using Evtero.SceneV2;
	using Utils;
	using Widgets;

	[SceneResource("Popups/sceneWhy.object", ScreenConstructor.SharedCM)]
	public class WhyPopup : Popup<WhyPopupResult> {

		#region Fields
		protected SceneObject _slider;
		protected Button _fConnectBtn;
		protected TextSceneObject _titleText;
		protected Button _closeBtn;
		protected TextSceneObject _bonus;
		protected TextSceneObject _btnName;
		#endregion Fields

		#region Alerts
		/// <summary>
		/// State names of the connect button used by SetBonus; FConnectBtn_Up2 and FConnectBtn_Up
		/// post the same names.
		/// </summary>
		private static class FacebookButtonState {
			internal static readonly FastString Normal = FastString.Make("up");
			internal static readonly FastString WithBonus = FastString.Make("up2");
		}
		#endregion Alerts

		#region Behaviors
		protected override void OnInitialized() {
			base.OnInitialized();
			_soundManager.Subscribe(_fConnectBtn);
			_fConnectBtn.Clicked += ConnectBtnOnClicked;

			// The slider content is a separate scene resource, built under a "root" object and
			// then placed in a scroll area.
			var scrollResource = _contentManager.Load<SceneResource>("sceneWhySlider.object");
			var scrollContainer = _sceneBuilder.BuildSceneObject<SceneObject>(FastString.Make("root"), scrollResource);
			// Sets the content model's size to its touchable area, so the two match.
			scrollContainer.Model.Size = scrollContainer.TouchableArea.Size;

			// The scroll area takes the slider's size both as its model size and as a touch
			// rectangle at the origin, so it covers the slider exactly and moves only
			// horizontally.
			var scroll = new ScrollArea(Static.Game, _contentManager) {
				Model = { Size = _slider.TouchableArea.Size },
				IsTouchable = true,
				ScrollDirection = ScrollArea.ScrollFlags.Horizontal,
				TouchableArea = new Rectangle(0, 0, _slider.TouchableArea.Size.Width, _slider.TouchableArea.Size.Height)
			};
			scroll.Container.AddChild(scrollContainer);

			_slider.AddChild(scroll);
		}

		private void ConnectBtnOnClicked() {
			DoClose(WhyPopupResult.ConnectToSocial);
		}

		public void SetBonus(long facebookRewardCoins)
		{
			// Zero or a negative reward leaves the bonus text as it was and shows the plain "up"
			// state.
			if (facebookRewardCoins > 0) {
				// Example: 5000 is formatted by ToCommaSeparatedString and placed between "+ $"
				// and " Bonus".
				_bonus.Text = string.Format("+ ${0} Bonus", facebookRewardCoins.ToCommaSeparatedString());
				_fConnectBtn.PostStateMachineEvent(FacebookButtonState.WithBonus);
			} else {
				_fConnectBtn.PostStateMachineEvent(FacebookButtonState.Normal);
			}
		}
		#endregion Behaviors

		#region Instancing
		public WhyPopup(IContentManager contentManager) : base(contentManager, "sceneWhy.object") { }
		#endregion Instancing

		#region Events Handlers
		public void FConnectBtn_Up2() { _fConnectBtn.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("up2"))); }
		public void FConnectBtn_Up() { _fConnectBtn.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("up"))); }
		#endregion Events Handlers
		protected override void InitializeComponents()
		{
_slider = _sceneObject.FindById<SceneObject>(FastString.Make("Slider"));
_fConnectBtn = _sceneObject.FindById<Button>(FastString.Make("FConnectBtn"));
_titleText = _sceneObject.FindById<TextSceneObject>(FastString.Make("TitleText"));
_closeBtn = _sceneObject.FindById<Button>(FastString.Make("CloseBtn"));
// The bonus and name texts are looked up inside the connect button, so it has to be found first.
_bonus = _fConnectBtn.FindById<TextSceneObject>(FastString.Make("bonus"));
_btnName = _fConnectBtn.FindById<TextSceneObject>(FastString.Make("BtnName"));

			base.InitializeComponents();
		}
	}
}
