/*
 * Shows a welcome bonus. Init(double) writes the bonus, formatted with ToCommaSeparatedString,
 * into the "Coins" text, and the collect button closes the popup with no result. It can be built
 * from "Popups/Welcome" or with a shared content manager.
 */
namespace BrivaRix.Common.Screens.Popups {
	using Evtero;
	using Evtero.Content;
	using Evtero.MVC;
	using Evtero.Scene;
	using Evtero.SceneV2.Widgets;
	using Slots.Common.Utils;

	[SceneResource("Popups/Welcome/scene.object", ScreenConstructor.SelfCreatedCM)]
	public class WelcomePopup : Popup<Unit> {

		#region Fields
		protected TextSceneObject _coins;
		protected Button _collectBtn;
		#endregion Fields

		#region Behaviors
		protected override void OnInitialized() {
			base.OnInitialized();
			_soundManager.Subscribe(_collectBtn);
			_collectBtn.Clicked += CollectBtnOnClicked;
		}

		/// <summary>
		/// The parameterless Init leaves the coins text as the scene defines it.
		/// </summary>
		public void Init() {}

		private void CollectBtnOnClicked() {
			DoClose(Unit.Nothing);
		}

		public void Init(double welcomeBonus) {
			// Needs InitializeComponents to have found "Coins" before it is called.
			_coins.Text = welcomeBonus.ToCommaSeparatedString();
		}
		#endregion Behaviors

		#region Instancing
		public WelcomePopup() : base("Popups/Welcome", "scene.object", null) {}

		public WelcomePopup(IContentManager contentManager) : base(contentManager, "scene.object") {}
		#endregion Instancing
		protected override void InitializeComponents()
		{
_coins = _sceneObject.FindById<TextSceneObject>(FastString.Make("Coins"));
// The collect button must exist here, because OnInitialized subscribes it without a check.
_collectBtn = _sceneObject.FindById<Button>(FastString.Make("CollectBtn"));

			base.InitializeComponents();
		}
	}
}
