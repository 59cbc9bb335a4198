/*
 * Shows a total-rewards message scene through the shared content manager. InitializeComponents
 * finds the text lines, title and buttons by id before the base initialization runs, and
 * OnInitialized makes the OK button close the popup with no result. OkBtn_Up and OkBtn_Dis switch
 * the OK button between its "up" and "dis" states.
 */
namespace BrivaRix.Common.Screens.Popups {
	using Evtero;
	using Evtero.MVC;
	using Evtero.Scene;
	using Evtero.States;
	using Evtero.SceneV2.Widgets;
	using Evtero.Content;
	using Slots.Common;
	using Evtero.Events;

	[SceneResource("Popups/sceneTotalRewards.object", ScreenConstructor.SharedCM)]
	public class TotalRewardPopup : Popup<Unit> {

		#region Fields
		protected TextSceneObject _line2;
		protected TextSceneObject _line1;
		protected TextSceneObject _line3;
		protected TextSceneObject _titleText1;
		protected TextSceneObject _line0;
		protected Button _okBtn;
		protected Button _closeBtn;
		protected TextSceneObject _btnName;
		#endregion Fields

		#region Behaviors
		protected override void OnInitialized() {
			base.OnInitialized();
			// Registers the OK button with the sound manager, which relies on _okBtn already
			// having been found in InitializeComponents.
			_soundManager.Subscribe(_okBtn);
			_okBtn.Clicked += () => DoClose(Unit.Nothing);
		}
		#endregion Behaviors

		#region Instancing
		public TotalRewardPopup(IContentManager contentManager) : base(contentManager, "sceneTotalRewards.object") { }
		#endregion Instancing

		#region Events Handlers
		/// <summary>
		/// The posted strings must match state names in the OK button's state machine.
		/// </summary>
		public void OkBtn_Up() { _okBtn.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("up"))); }
		public void OkBtn_Dis() { _okBtn.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("dis"))); }
		#endregion Events Handlers
		protected override void InitializeComponents()
		{
			_line2 = _sceneObject.FindById<TextSceneObject>(FastString.Make("line2"));
_line1 = _sceneObject.FindById<TextSceneObject>(FastString.Make("line1"));
_line3 = _sceneObject.FindById<TextSceneObject>(FastString.Make("line3"));
_titleText1 = _sceneObject.FindById<TextSceneObject>(FastString.Make("TitleText1"));
_line0 = _sceneObject.FindById<TextSceneObject>(FastString.Make("line0"));
_okBtn = _sceneObject.FindById<Button>(FastString.Make("OkBtn"));
_closeBtn = _sceneObject.FindById<Button>(FastString.Make("CloseBtn"));
// BtnName is searched inside the OK button rather than the whole scene, so this lookup must come
// after _okBtn is assigned.
_btnName = _okBtn.FindById<TextSceneObject>(FastString.Make("BtnName"));

			base.InitializeComponents();
		}
	}
}
