/*
 * Popup that shows a social-network connection bonus. SetBonus stores the amount and writes it
 * with group separators. COLLECT starts the coins animation from the CoinsAnimation object for
 * that amount, and the popup closes with true only when the animator reports that all coins have
 * landed.
 */
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Slots.Common;
using TextSceneObject = Evtero.Scene.TextSceneObject;

namespace BrivaRix.Common.Screens.Popups.FacebookReward
{
	/// <summary>
	/// Shows the coins the server credited for connecting the social network; COLLECT flies them
	/// into the balance and closes with true.
	/// </summary>
	[SceneResource ("Popups/FacebookReward/scene.object", ScreenConstructor.SharedCM)]
	public class FacebookRewardPopup : Popup<bool>
	{
		private readonly CoinsAnimator _coinsAnimator;
		private readonly GameSession _gameSession;
		/// <summary>
		/// Stored by SetBonus and passed to the coins animator; it stays 0 if SetBonus is never
		/// called.
		/// </summary>
		private long _bonus;

		protected TextSceneObject _titleText;
		protected TextSceneObject _coinsText;
		protected Button _collectBtn;
		protected TextSceneObject _btnName;
		protected SceneObject _coinsAnimation;

		public FacebookRewardPopup(IContentManager commonContentManager, CoinsAnimator coinsAnimator, GameSession gameSession)
			: base(commonContentManager, "Popups/FacebookReward/scene.object")
		{
			_coinsAnimator = coinsAnimator;
			_gameSession = gameSession;
		}

		public void SetBonus(long coins)
		{
			_bonus = coins;
			_coinsText.Text = coins.ToString("N0");
		}

		protected override void OnInitialized()
		{
			base.OnInitialized();
			_titleText.Text = "Thanks for connecting!";
			_btnName.Text = "COLLECT";
			_soundManager.Subscribe(_collectBtn);
			_collectBtn.Clicked += OnCollectClicked;
		}

		/// <summary>
		/// The popup closes once the coins have reached the balance.
		/// </summary>
		private void OnCollectClicked()
		{
			// Turning off touch stops a second tap from subscribing again and starting a second
			// animation.
			_collectBtn.IsTouchable = false;
			// The handler is subscribed before the animation starts, so its completion cannot be
			// missed.
			_coinsAnimator.AllCoinsAnimationsCompleted += OnCoinsCollected;
			_coinsAnimator.AnimateAsync(_coinsAnimation, _bonus, _gameSession);
		}

		private void OnCoinsCollected()
		{
			_coinsAnimator.AllCoinsAnimationsCompleted -= OnCoinsCollected;
			DoClose(true);
		}

		protected override void OnClosing()
		{
			// Unsubscribing here stops a popup that was closed another way from calling DoClose
			// later, when the coins animation ends.
			_coinsAnimator.AllCoinsAnimationsCompleted -= OnCoinsCollected;
			base.OnClosing();
		}

		protected override void InitializeComponents()
		{
			_titleText = _sceneObject.FindById<TextSceneObject>("TitleText");
			_coinsText = _sceneObject.FindById<TextSceneObject>("CoinsText");
			_collectBtn = _sceneObject.FindById<Button>("CollectBtn");
			_btnName = _collectBtn.FindById<TextSceneObject>("BtnName");
			_coinsAnimation = _sceneObject.FindById<SceneObject>("CoinsAnimation");
			base.InitializeComponents();
		}
	}
}
