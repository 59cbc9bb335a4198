/*
 * Supplies the scene parts and welcome texts that TrsWelcomePopupBase works with, for the welcome
 * shown to a new player who joined with a bonus. InitializeComponents finds the line, the benefits
 * button, the label and the light, and the overridden properties hand these to the base class. The
 * benefits button closes the popup with true.
 */
namespace BrivaRix.Common.Screens.Popups.TotalRewardSocial
{
	using Evtero.Content;
	using Evtero.Scene;
	using Evtero.SceneV2.Widgets;

	/// <summary>
	/// The loyalty welcome of a new player who joined with a bonus; the benefits button closes it with
	/// true.
	/// </summary>
	[SceneResource("Popups/sceneTRS_Welcome1.object", ScreenConstructor.SharedCM)]
	public class TrsNewUserWithBonusWelcomePopup : TrsWelcomePopupBase
	{
		protected TextSceneObject _line0;
		protected Button _checkOutBenefitBtn;
		protected SceneObject _tRLabel;
		protected SceneObject _light;
		protected TextSceneObject _btnName;

		public TrsNewUserWithBonusWelcomePopup(IContentManager contentManager) : base(contentManager, "sceneTRS_Welcome1.object") { }

		protected override void OnInitialized()
		{
			base.OnInitialized();
			// The only close handler set here is on the benefits button, and it always closes with
			// true.
			_soundManager.Subscribe(_checkOutBenefitBtn);
			_checkOutBenefitBtn.Clicked += () => DoClose(true);
		}

		/// <summary>
		/// These overrides pass the fields found in InitializeComponents to the base class under
		/// its property names.
		/// </summary>
		protected override SceneObject _lightBase
		{
			get { return _light; }
		}

		protected override SceneObject _tRLabelBase
		{
			get { return _tRLabel; }
		}

		protected override TextSceneObject _line0Base
		{
			get { return _line0; }
		}

		protected override string TextWithoutName
		{
			get { return "Welcome to Total Rewards Social"; }
		}

		protected override string TextWithName
		{
			// The text starts with a comma and a space, so it reads correctly after a name.
			get { return ", welcome to Total Rewards Social"; }
		}

		protected override void InitializeComponents()
		{
			_line0 = _sceneObject.FindById<TextSceneObject>("line0");
			_checkOutBenefitBtn = _sceneObject.FindById<Button>("CheckOutBenefitBtn");
			_tRLabel = _sceneObject.FindById<SceneObject>("TRLabel");
			_light = _sceneObject.FindById<SceneObject>("Light");
			// _btnName is found under the benefits button, and this class writes no text to it.
			_btnName = _checkOutBenefitBtn.FindById<TextSceneObject>("BtnName");
			base.InitializeComponents();
		}
	}
}
