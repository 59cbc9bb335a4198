/*
 * Shows a first-session welcome built on TrsWelcomePopupBase. It finds its scene parts by id and
 * hands the light, the tier label and the first text line to the base through overriding
 * properties. It also supplies the two welcome texts the base works with. The check-out-benefits
 * button closes the popup with true, and public handlers switch that button and the tier label
 * between named states.
 */
namespace BrivaRix.Common.Screens.Popups.TotalRewardSocial
{
	using Evtero;
	using Evtero.Events;
	using Evtero.Scene;
	using Evtero.SceneV2.Widgets;
	using Evtero.Content;

	[SceneResource("Popups/sceneTRS_Welcome3.object", ScreenConstructor.SharedCM)]
	public class TrsFirstSessionWelcomePopup : TrsWelcomePopupBase
	{
		#region Fields
		protected TextSceneObject _line1;
		protected TextSceneObject _line0;
		protected TextSceneObject _titleText0;
		protected Button _checkOutBenefitBtn;
		protected SceneObject _tRLabel;
		protected Button _closeBtn;
		protected SceneObject _light;
		protected TextSceneObject _btnName;
		protected TextSceneObject _socialStatusText;
		protected TextSceneObject _statusText;
		#endregion Fields

		#region Behaviors
		protected override void OnInitialized()
		{
			base.OnInitialized();

			// In this class, the benefits button is what closes the popup with true.
			_checkOutBenefitBtn.Clicked += BenifitsClicked;
			_soundManager.Subscribe(_checkOutBenefitBtn);
		}

		private void BenifitsClicked()
		{
			DoClose(true);
		}

		/// <summary>
		/// Maps the base's light slot to this scene's "Light" object.
		/// </summary>
		protected override SceneObject _lightBase
		{
			get { return _light; }
		}

		/// <summary>
		/// Maps the base's label slot to the "TRLabel" object, which holds the status texts.
		/// </summary>
		protected override SceneObject _tRLabelBase
		{
			get { return _tRLabel; }
		}

		/// <summary>
		/// Maps the base's first line to the "line0" text.
		/// </summary>
		protected override TextSceneObject _line0Base
		{
			get { return _line0; }
		}

		protected override string TextWithoutName
		{
			get { return "Welcome to Total Rewards Social"; }
		}

		/// <summary>
		/// Begins with a comma and space, so it reads as a suffix placed after a preceding name.
		/// </summary>
		protected override string TextWithName
		{
			get { return ", welcome to Total Rewards Social"; }
		}

		#endregion Behaviors

		#region Instancing
		public TrsFirstSessionWelcomePopup(IContentManager contentManager) : base(contentManager, "sceneTRS_Welcome3.object") { }
		#endregion Instancing
		#region Events Handlers
		/// <summary>
		/// The "up" and "dis" strings must match states in the benefits button's state machine.
		/// </summary>
		public void CheckOutBenefitBtn_Up() { _checkOutBenefitBtn.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("up"))); }
		public void CheckOutBenefitBtn_Dis() { _checkOutBenefitBtn.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("dis"))); }
		/// <summary>
		/// Each TRLabel handler posts one tier state name to the label's state machine. The strings
		/// must match the states defined in the scene.
		/// </summary>
		public void TRLabel_Platinum() { _tRLabel.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("platinum"))); }
		public void TRLabel_Diamond() { _tRLabel.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("diamond"))); }
		public void TRLabel_Gold() { _tRLabel.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("gold"))); }
		public void TRLabel_BlackDiamond() { _tRLabel.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("black_diamond"))); }
		public void TRLabel_RoyalDiamond() { _tRLabel.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("royal_diamond"))); }
		public void TRLabel_Silver() { _tRLabel.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("silver"))); }
		public void TRLabel_Bronze() { _tRLabel.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("bronze"))); }
		#endregion Events Handlers
		protected override void InitializeComponents()
		{
			_line1 = _sceneObject.FindById<TextSceneObject>(FastString.Make("line1"));
_line0 = _sceneObject.FindById<TextSceneObject>(FastString.Make("line0"));
_titleText0 = _sceneObject.FindById<TextSceneObject>(FastString.Make("TitleText0"));
_checkOutBenefitBtn = _sceneObject.FindById<Button>(FastString.Make("CheckOutBenefitBtn"));
_tRLabel = _sceneObject.FindById<SceneObject>(FastString.Make("TRLabel"));
_closeBtn = _sceneObject.FindById<Button>(FastString.Make("CloseBtn"));
_light = _sceneObject.FindById<SceneObject>(FastString.Make("Light"));
// BtnName, SocialStatusText and StatusText are searched inside their parent objects, so the
// parents have to be found first.
_btnName = _checkOutBenefitBtn.FindById<TextSceneObject>(FastString.Make("BtnName"));
_socialStatusText = _tRLabel.FindById<TextSceneObject>(FastString.Make("SocialStatusText"));
_statusText = _tRLabel.FindById<TextSceneObject>(FastString.Make("StatusText"));

			base.InitializeComponents();
		}
	}
}
