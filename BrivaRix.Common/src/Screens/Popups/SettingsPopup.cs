/*
 * Drives a settings popup: widgets are looked up by id from the scene object, click handlers are
 * wired once on initialization, and the caller fills the view through ApplySettings. The sound and
 * notification checkboxes use Down to mean off, so each value is inverted on the way in and on the
 * way out. Sign-out, connect and close each end the popup with a SettingsPopupResult that carries
 * the chosen action plus the current sound and notification flags. Enter-token and free-up-storage
 * info clicks are raised as events instead and leave the popup open. Copy-to-clipboard shows a
 * confirmation modal on top.
 */
using System;
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using BrivaRix.Common.Utils;
using Slots.Common;
using Slots.Common.Analytics;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.Plugin;
using Slots.Common.Utils;
using Button = Evtero.SceneV2.Widgets.Button;

namespace BrivaRix.Common.Screens.Popups
{
	[SceneResource("Popups/Settings.object", ScreenConstructor.SharedCM)]
	public class SettingsPopup : Popup<SettingsPopupResult>
	{
		/// <summary>
		/// These services are set only by the four-argument constructor; the one-argument
		/// constructor leaves them null.
		/// </summary>
		readonly ScreenFactory _screenFactory;
		readonly IUserAvatarLoader _userAvatarLoader;
		readonly IClipboardManager _clipboardManager;

		/// <summary>
		/// Set by ApplySettings and cleared in OnClosing; SoundBtnOnClicked calls it only while it
		/// is non-null.
		/// </summary>
		Action<bool> _soundsEnabledChangedCallback;

		/// <summary>
		/// Both events start with empty delegates, so raising them needs no null check even with no
		/// subscribers.
		/// </summary>
		public event Action EnterTokenClick = () => { };

		public event Action FreeUpStorageInfoClick = () => { };

		/// <summary>
		/// Chains to the one-argument constructor, which passes the scene file to the base, and
		/// then stores the services.
		/// </summary>
		public SettingsPopup(IContentManager sharedContentManager, ScreenFactory screenFactory,
			IUserAvatarLoader userAvatarLoader,
			IClipboardManager clipboardManager)
			: this(sharedContentManager)

		{
			_screenFactory = screenFactory;
			_userAvatarLoader = userAvatarLoader;
			_clipboardManager = clipboardManager;
		}

		/// <summary>
		/// Uses the widget fields assigned in InitializeComponents. Each button's click goes to a
		/// handler, and most buttons are also passed to _soundManager; the info button is not.
		/// Labels get fixed English text.
		/// </summary>
		protected override void OnInitialized()
		{
			base.OnInitialized();

			_notificationBtn.Clicked += NotificationBtnOnClicked;
			_soundManager.Subscribe(_notificationBtn);

			_soundBtn.Clicked += SoundBtnOnClicked;
			_soundManager.Subscribe(_soundBtn);

			_soundManager.Subscribe(_signOutBtn);
			_signOutBtn.Clicked += SignOutButtonOnClicked;

			_soundManager.Subscribe(_connectBtn);
			_connectBtn.Clicked += ConnectBtnOnClicked;

			_soundManager.Subscribe(_copyToClipboardBtn);
			_copyToClipboardBtn.Clicked += CopyToClipboardBtnOnClicked;

			_soundManager.Subscribe(_enterTokenBtn);
			_enterTokenBtn.Clicked += EnterTokenBtnOnClicked;

			_connectBtnBtnName.Text = "CONNECT";
			_enterTokenBtnBtnName.Text = "ENTER TOKEN";
			_signOutBtnBtnName.Text = "SIGN OUT";
			_copyToClipboardBtnBtnName.Text = "COPY TO CLIPBOARD";

			_infoBtn.Clicked += FreeUpStorageInfoBtnClicked;
			_freeUpStorageText.Text = "Free Up Storage";
			_infoBtnBtnName.Text = "INFO";

		}

		void EnterTokenBtnOnClicked()
		{
			EnterTokenClick();
		}

		void FreeUpStorageInfoBtnClicked()
		{
			FreeUpStorageInfoClick();
		}

		/// <summary>
		/// Copies the stored user id as decimal text and then shows a success popup modally. If
		/// ApplySettings was never called, the id copied is 0. Cancellation while waiting is
		/// swallowed, so the async void handler ends quietly.
		/// </summary>
		async void CopyToClipboardBtnOnClicked()
		{
			try
			{
				_clipboardManager.CopyText(_userDbId.ToString());
				var popup = await _screenFactory.ClipboardSuccessPopup();
				await ShowModal(popup);
			}
			catch (OperationCanceledException)
			{

			}
		}

		/// <summary>
		/// Reads the checkbox after the click. Down means muted, so Down false reports true. The
		/// caller hears about sound changes at once, while notification changes are only reported
		/// in the result.
		/// </summary>
		void SoundBtnOnClicked()
		{
			var soundEnabled = !_soundBtn.Down;
			if (_soundsEnabledChangedCallback != null)
				_soundsEnabledChangedCallback(soundEnabled);

		}

		/// <summary>
		/// Only switching notifications off (Down true) shows the explanation popup; switching them
		/// back on does nothing here. Cancellation while waiting is swallowed.
		/// </summary>
		async void NotificationBtnOnClicked()
		{
			try
			{
				if (_notificationBtn.Down)
				{
					var popup = await _screenFactory.GetGenericPopup();
					popup
						.WithTitle("NOTIFICATIONS ARE OFF")
						.WithText("To get messages from us,", "please change your settings")
						.WithButtons("OK");

					await ShowModal(popup);
				}
			}
			catch (OperationCanceledException)
			{

			}

		}

		/// <summary>
		/// Closing this way still returns the current toggle states, so the caller can save them.
		/// </summary>
		protected override void OnClosePopupCliked()
		{
			var result = CreateResult(SettingsPopupResultType.Close);
			DoClose(result);
		}

		/// <summary>
		/// The analytics event is logged before closing, so it is recorded whatever the caller then
		/// does with the Logout result.
		/// </summary>
		void SignOutButtonOnClicked()
		{
			Analytics.Instance.UserLoggedOutInSettings();
			var result = CreateResult(SettingsPopupResultType.Logout);
			DoClose(result);
		}

		void ConnectBtnOnClicked()
		{
			Analytics.Instance.UserLoggedInInSettings();
			var result = CreateResult(SettingsPopupResultType.ConnectToFacebook);
			DoClose(result);
		}

		/// <summary>
		/// Inverts both checkboxes back into on flags: for example, _soundBtn.Down false gives
		/// SoundOn true.
		/// </summary>
		SettingsPopupResult CreateResult(SettingsPopupResultType type)
		{
			return new SettingsPopupResult(type, !_soundBtn.Down, !_notificationBtn.Down);
		}

		/// <summary>
		/// Zero until ApplySettings stores it.
		/// </summary>
		long _userDbId;

		/// <summary>
		/// Fills the view from caller state and returns this for chaining. The id label is set only
		/// for ids above 0. A social user outside SaMode gets a connected panel state, and anyone
		/// else gets a not-connected one. Each of these uses its storage variant when
		/// canMachineManagement is set. A positive reward count fills the bonus text with the
		/// comma-separated count and switches the connect button's state.
		/// </summary>
		public SettingsPopup ApplySettings(
			bool sound, Action<bool> soundsEnabledChangedCallback, bool notifications,
			bool isSaMode, SocialNetworkUserInfo snUserInfo, long facebookRewardCoins, long userDbId,
			bool canRestoreAccount, bool canMachineManagement)
		{
			_soundsEnabledChangedCallback = soundsEnabledChangedCallback;

			_soundBtn.Down = !sound;
			_notificationBtn.Down = !notifications;

			_userDbId = userDbId;
			if (userDbId > 0)
			{
				_idText.Text = "My ID: " + userDbId;
			}

			if (!isSaMode && snUserInfo != null)
			{
				_connectType.PostStateMachineEvent(canMachineManagement ? LoggedInState.ConnectedWithStorage : LoggedInState.Connected);
				_nameText.Text = snUserInfo.GetFullName();

				// Not awaited: the name and states apply at once, and the avatar appears when
				// loading finishes.
				LoadAvatarAsync();
			}
			else
			{
				_connectType.PostStateMachineEvent(canMachineManagement ? LoggedInState.NotConnectedWithStorage : LoggedInState.NotConnected);
			}

			if (facebookRewardCoins > 0)
			{
				_bonus.Text = string.Format("+ ${0} Bonus", facebookRewardCoins.ToCommaSeparatedString());
				_connectBtn.PostStateMachineEvent(FacebookRewardState.Yes);
			}
			else
			{
				_connectBtn.PostStateMachineEvent(FacebookRewardState.No);
			}

			// One flag hides or shows both the button and its text together.
			_enterTokenBtn.Hidden = _restoreMyAccountText.Hidden = !canRestoreAccount;

			return this;
		}

		/// <summary>
		/// Event names that ApplySettings posts to _connectType, chosen by the connection flag and
		/// the storage flag.
		/// </summary>
		static class LoggedInState
		{
			internal static readonly FastString Connected = FastString.Make("connected");
			internal static readonly FastString ConnectedWithStorage = FastString.Make("connected_upstorage");
			internal static readonly FastString NotConnected = FastString.Make("not_connected");
			internal static readonly FastString NotConnectedWithStorage = FastString.Make("not_connected_upstorage");
		}


		/// <summary>
		/// Event names for _connectBtn: the first when a positive reward is shown, the second
		/// otherwise.
		/// </summary>
		static class FacebookRewardState
		{
			internal static readonly FastString Yes = FastString.Make("up2");
			internal static readonly FastString No = FastString.Make("up");
		}




		/// <summary>
		/// Clears the previous avatar children and their resources first, so a repeated call does
		/// not stack images. The avatar is requested at the slot's model size, and a null result
		/// leaves the slot empty.
		/// </summary>
		async void LoadAvatarAsync()
		{
			_userAva.RemoveAllChildren(ComponentRemoveMode.WithResources);
			var avatar = await _userAvatarLoader.LoadAsync(_userAva.Model.Size);
			if (avatar != null)
			{
				_userAva.SetSingleChild(avatar);
			}
		}

		/// <summary>
		/// Dropping the callback means sound toggles made after closing are not reported to the
		/// caller.
		/// </summary>
		protected override void OnClosing()
		{
			base.OnClosing();

			// unsubscribe from swithch button
			_soundsEnabledChangedCallback = null;
		}




		/// <summary>
		/// These public methods post state events straight to the state machines, letting callers
		/// change the panel or connect-button state after ApplySettings.
		/// </summary>
		public void ConnectType_ConnectedUpstorage()
		{
			this._connectType.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("connected_upstorage")));
		}

		public void ConnectType_ConnectedFull()
		{
			this._connectType.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("connectedFull")));
		}

		public void ConnectType_Connected()
		{
			this._connectType.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("connected")));
		}

		public void ConnectType_NotConnected()
		{
			this._connectType.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("not_connected")));
		}

		public void ConnectType_NotConnectedUpstorage()
		{
			this._connectType.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("not_connected_upstorage")));
		}

		public void ConnectBtn_Up2()
		{
			this._connectBtn.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("up2")));
		}

		public void ConnectBtn_Up()
		{
			this._connectBtn.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("up")));
		}

		/// <summary>
		/// The close button is found from the root scene object and most widgets under ConnectType.
		/// The bonus text and the BtnName labels are found under their own buttons, since each
		/// button holds a child with the same BtnName id. OnInitialized uses these fields, so they
		/// must be assigned before it runs.
		/// </summary>
		protected override void InitializeComponents()
		{
			_connectType  = _sceneObject.FindById<SceneObject>("ConnectType");  
			_closeBtn  = _sceneObject.FindById<Button>("CloseBtn");  
			_socialFeaturesBtn  = _connectType.FindById<CheckBox>("SocialFeaturesBtn");  
			_userAva  = _connectType.FindById<SceneObject>("UserAva");  
			_notificationBtn  = _connectType.FindById<CheckBox>("NotificationBtn");  
			_soundBtn  = _connectType.FindById<CheckBox>("SoundBtn");  
			_restoreMyAccountText  = _connectType.FindById<TextSceneObject>("RestoreMyAccountText");  
			_titleText  = _connectType.FindById<TextSceneObject>("TitleText");  
			_loginText = _connectType.FindById<TextSceneObject>("LoginText");  
			_soundsText = _connectType.FindById<TextSceneObject>("SoundsText");
			_freeUpStorageText = _connectType.FindById<TextSceneObject>("FreeUpStorageText");
			_notificationText = _connectType.FindById<TextSceneObject>("NotificationText");
			_enterTokenBtn = _connectType.FindById<Button>("EnterTokenBtn");
			_nameText = _connectType.FindById<TTFSceneObject>("NameText");
			_socialFeaturesText = _connectType.FindById<TextSceneObject>("SocialFeaturesText");
			_idText = _connectType.FindById<TextSceneObject>("IdText");
			_connectBtn = _connectType.FindById<Button>("ConnectBtn");
			_signOutBtn = _connectType.FindById<Button>("SignOutBtn");
			_copyToClipboardBtn = _connectType.FindById<Button>("CopyToClipboardBtn");
			_infoBtn = _connectType.FindById<Button>("InfoBtn");
			_bonus = _connectBtn.FindById<TextSceneObject>("bonus");
			_enterTokenBtnBtnName = _enterTokenBtn.FindById<TextSceneObject>("BtnName");
			_connectBtnBtnName = _connectBtn.FindById<TextSceneObject>("BtnName");
			_signOutBtnBtnName = _signOutBtn.FindById<TextSceneObject>("BtnName");
			_copyToClipboardBtnBtnName = _copyToClipboardBtn.FindById<TextSceneObject>("BtnName");
			_infoBtnBtnName = _infoBtn.FindById<TextSceneObject>("BtnName");
			 
			base.InitializeComponents();
		}
		
		/// <summary>
		/// Passes the scene file name to the base Popup.
		/// </summary>
		public SettingsPopup(IContentManager contentManager) : base(contentManager, "Settings.object")
		{
		}
		 
		/// <summary>
		/// Widget references assigned in InitializeComponents; they are protected so subclasses can
		/// reach them.
		/// </summary>
		protected SceneObject _connectType;
		protected Button _closeBtn;
		protected CheckBox _socialFeaturesBtn;
		protected SceneObject _userAva;
		protected CheckBox _notificationBtn;
		protected CheckBox _soundBtn;
		protected TextSceneObject _restoreMyAccountText;
		protected TextSceneObject _titleText;
		protected TextSceneObject _loginText;
		protected TextSceneObject _soundsText;
		protected TextSceneObject _freeUpStorageText;
		protected TextSceneObject _notificationText;
		protected Button _enterTokenBtn;
		protected TTFSceneObject _nameText;
		protected TextSceneObject _socialFeaturesText;
		protected TextSceneObject _idText;
		protected Button _connectBtn;
		protected Button _signOutBtn;
		protected Button _copyToClipboardBtn;
		protected Button _infoBtn;
		protected TextSceneObject _bonus;
		protected TextSceneObject _enterTokenBtnBtnName;
		protected TextSceneObject _connectBtnBtnName;
		protected TextSceneObject _signOutBtnBtnName;
		protected TextSceneObject _copyToClipboardBtnBtnName;
		protected TextSceneObject _infoBtnBtnName;

	}
}
