/*
 * Shows the unlock-a-game purchase popup, preferring a scene made for the given game and falling
 * back to a generic one. The constructor builds the per-game path, then
 * ValidateCustomContentManager swaps in the shared popup content manager and scene name when that
 * path has no scene. InitializeComponents resolves nodes, OnInitialized hooks the click sound and
 * forwards the unlock click to BuyMachineClicked, and Initialize fills in the price, the machine
 * icon and the reward points.
 */
using System;
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Slots.Common.Lobby.Model.Payments;
using Slots.Common.Utils;
using BrivaRix.Common.Utils;
using Evtero.SceneV2.Widgets;


namespace BrivaRix.Common.Screens.Popups
{
	public class BuyMachinePopup
		: Popup<System.Boolean>
	{
		/// <summary>
		/// Formatted with the game subtype id, so id 7 gives "Popups/UnlockGamePopUps/game7".
		/// </summary>
		private const string PATH = "Popups/UnlockGamePopUps/game{0}";

		private Evtero.Scene.TextSceneObject _btnName;

		private readonly IGameIconFactory _gameIconFactory;
		
		private Evtero.Scene.SceneObject _icon;
		
		private Evtero.Scene.TextSceneObject _statusPointsText;
		
		private Evtero.Scene.SceneObject _trsHolder;
		
		private Evtero.SceneV2.Widgets.Button _unlockGameBtn;
		
		/// <summary>
		/// Invoked when unlock game button is clicked
		/// </summary>
		public event System.Action BuyMachineClicked;

		public BuyMachinePopup(IContentManager popupContentManager, IGameIconFactory gameIconFactory, int gameSubTypeId)
			: base (string.Format(PATH, gameSubTypeId), "scene.object")
		{
			_gameIconFactory = gameIconFactory;
			ValidateCustomContentManager(popupContentManager);
		}

		private void ValidateCustomContentManager(IContentManager popupContentManager)
		{
			// A null stream means no per-game scene exists; the old manager is unloaded and
			// disposed before it is replaced, and the using block accepts the null.
			using (var stream = _contentManager.OpenStream (_sceneName))
			{
				if (null == stream)
				{
					_contentManager.UnLoad();
					_contentManager.Dispose();
					
					_contentManager = popupContentManager;
					_sceneName = "sceneBuyMachine.object";
				}
			}
		}

		public void Initialize(UnlockMachineCurrencyInfo costInfo, int totalRewardPoints = -1)
		{
			// The label text loaded from the scene serves as the format template, so its {0}
			// receives the cost.
			_btnName.Text = string.Format(_btnName.Text, costInfo.cost);
			if (null != _gameIconFactory && _icon != null)
			{
				var selectMachineButton = _gameIconFactory.GetMachineIcon(costInfo.gameSubTypeId);
				selectMachineButton.IsTouchable = false;
				_icon.RemoveAllChildren();
				_icon.AddChild(selectMachineButton);
			}

			if (_trsHolder != null)
			{
				// -1 is the default and means there are no reward points; with -1, or when there
				// is no status text node, the TRS holder is switched off.
				if (totalRewardPoints != -1 && _statusPointsText != null)
				{
					_trsHolder.PostStateMachineEvent("trs_on");
					_statusPointsText.Text = string.Format(_statusPointsText.Text, totalRewardPoints.ToCommaSeparatedString());
				}
				else
				{
					_trsHolder.PostStateMachineEvent("trs_off");
				}
			}
		}

		protected override void OnInitialized()
		{
			base.OnInitialized();
			_soundManager.Subscribe(_unlockGameBtn);
			_unlockGameBtn.Clicked += () => { BuyMachineClicked (); };
		}
	
		protected override void InitializeComponents()
		{
			base.InitializeComponents();
			_unlockGameBtn = _sceneObject.FindById<Evtero.SceneV2.Widgets.Button> (FastString.Make ("UnlockGameBtn"));
			_icon = _sceneObject.FindById<Evtero.Scene.SceneObject> (FastString.Make ("Icon"));
			_statusPointsText = _sceneObject.FindById<Evtero.Scene.TextSceneObject> (FastString.Make ("StatusPointsText"));
			_btnName = _unlockGameBtn.FindById<Evtero.Scene.TextSceneObject> (FastString.Make ("BtnName"));
			_trsHolder = _sceneObject.FindById<Evtero.Scene.SceneObject> (FastString.Make ("TRS"));
		}
	}
}
