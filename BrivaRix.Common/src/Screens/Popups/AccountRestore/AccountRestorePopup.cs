/*
 * A popup that collects an email address and raises SendTokenClick with it, or closes with the
 * social-network relogin result. InitializeComponents finds the scene elements by id.
 * OnInitialized then gives them fixed texts, wires the buttons and creates the first cancellation
 * source. Each OnShow empties the field, hides the error and binds the virtual keyboard.
 * NotifyInvalidToken shows an error, waits six seconds and then switches it to its border state. A
 * send click cancels that wait and replaces the source, so only the newest error sequence can
 * reach the border state.
 */
using System;
using System.Threading;
using BrivaRix.Common.Utils;
using Evtero.Content;
using Evtero.Events;
using Evtero.SceneV2.Widgets;
using Slots.Common.Utils;
using Evtero;
using Evtero.Scene;
// ReSharper disable All

namespace BrivaRix.Common.Screens.Popups.AccountRestore
{
	/// <summary>
	/// Ties the popup to its scene resource path; both constructors pass the bare file name to the
	/// base class.
	/// </summary>
	[SceneResource("Popups/sceneAccountRestore3.object", ScreenConstructor.SharedCM)]
	public class AccountRestorePopup:Popup<AccountRestorePopupResult>
	{
	    /// <summary>
	    /// Only the two-argument constructor sets this, yet OnShow, OnClosing and both click
	    /// handlers call it, so those paths need that constructor.
	    /// </summary>
	    private readonly VirtualKeyboardController _virtualKeyboardController;
        /// <summary>
        /// Starts with an empty handler, so raising it needs no null check when nothing has
        /// subscribed.
        /// </summary>
        public event Action<string> SendTokenClick = a => { };
        /// <summary>
        /// Set in Dispose and read after the six-second wait, so the border event is not posted
        /// once the popup is disposed.
        /// </summary>
        private bool _isDisposed = false;
        /// <summary>
        /// Replaced on every send click after the old one is cancelled; a running
        /// NotifyInvalidToken holds the token of the source that was current when its wait began.
        /// </summary>
        private CancellationTokenSource _validationCancellationTokenSource;

        protected SceneObject _errorMsg;
        protected Button _sendBtn;
        protected Button _fConnectBtn;
        protected TextSceneObject _titleText;
        protected TextSceneObject _line3;
        protected TextSceneObject _line2;
        protected TextSceneObject _line1;
        protected TextSceneObject _line0;
        protected TextEdit _eMailText;
        protected Button _closeBtn;
        protected TextSceneObject _errorMsgText;
        protected TextSceneObject _bonus;
        protected TextSceneObject _sendBtnBtnName;
        protected TextSceneObject _fConnectBtnBtnName;

        /// <summary>
        /// Lets the one-argument constructor load the scene, then stores the keyboard controller.
        /// </summary>
        public AccountRestorePopup(IContentManager popupContentManager, VirtualKeyboardController virtualKeyboardController)
            : this(popupContentManager)
        {
            _virtualKeyboardController = virtualKeyboardController;
        }

        public AccountRestorePopup(IContentManager contentManager)
            : base(contentManager, "sceneAccountRestore3.object")
        {
        }

        /// <summary>
        /// Uses the fields InitializeComponents filled; the email field is capped at 40 characters.
        /// </summary>
        protected override void OnInitialized()
        {
            _sendBtnBtnName.Text = "SEND";
            _fConnectBtnBtnName.Text = "CONNECT";
            _line0.Text = "Store your account details in case your device is lost or replaced.";
            _line1.Text = "Receive a token to secure your balance and level: ";
            _line2.Text = "Enter your email:";
            _eMailText.MaxLength = 40;
            _soundManager.Subscribe(_fConnectBtn);
            _fConnectBtn.Clicked += FconnectBtn_OnClicked;
            _soundManager.Subscribe(_sendBtn);
            _sendBtn.Clicked += SendBtn_OnClicked;
            // Must exist before NotifyInvalidToken or a send click, because both read it.
            _validationCancellationTokenSource = new CancellationTokenSource();

            base.OnInitialized();
        }

        /// <summary>
        /// Resets the popup on every showing, so text or an error from an earlier showing does not
        /// remain.
        /// </summary>
        public override void OnShow()
        {
            _eMailText.Text = string.Empty;
            _errorMsg.PostStateMachineEvent("hide");
            _virtualKeyboardController.Configure(_eMailText);

            base.OnShow();
        }

        /// <summary>
        /// Being async void, callers cannot await it, and any cancellation is swallowed. For
        /// example, if send is clicked two seconds into the wait, the old source is cancelled, the
        /// wait throws and the border state is never posted.
        /// </summary>
        public async void NotifyInvalidToken()
        {
            try
            {
                // Ends at once if the current source is already cancelled, before any text
                // changes.
                _validationCancellationTokenSource.Token.ThrowIfCancellationRequested();

                _errorMsgText.Text = "Please provide a valid email!";
                _errorMsg.PostStateMachineEvent("show");
                // The token is read now, so cancelling this source ends the wait even after the
                // field points to a newer source.
                await GameTimer.Wait(TimeSpan.FromSeconds(6), _validationCancellationTokenSource.Token);

                // The popup may have been disposed during the six seconds.
                if (!_isDisposed)
                {
                    _errorMsg.PostStateMachineEvent("showBorder");
                }
            }
            catch (OperationCanceledException) {}
        }

        protected override void  OnClosePopupCliked()
        {
            DoClose(AccountRestorePopupResult.Close);
        }

        protected override void  OnClosing()
        {
            // Unbinds the keyboard from the email field as the popup closes.
            _virtualKeyboardController.Clear(_eMailText);
        }

        /// <summary>
        /// Order matters: the old source is cancelled before a new one is stored, which ends any
        /// pending error wait. The error is hidden before subscribers see the text, so a handler
        /// that calls NotifyInvalidToken again works on the fresh source.
        /// </summary>
        private void SendBtn_OnClicked()
        {
            _virtualKeyboardController.HideKeyboard();
            _validationCancellationTokenSource.Cancel();
            _errorMsg.PostStateMachineEvent("hide");
            _validationCancellationTokenSource = new CancellationTokenSource();
            SendTokenClick(_eMailText.Text);
        }

        /// <summary>
        /// Closes without raising SendTokenClick, so no email is passed on.
        /// </summary>
        private void FconnectBtn_OnClicked()
        {
            _virtualKeyboardController.HideKeyboard();
            DoClose(AccountRestorePopupResult.ReloginUsingSocialNetwork);
        }

        protected override void Dispose(bool disposing)
        {
            _isDisposed = true;
            base.Dispose(disposing);
        }

        /// <summary>
        /// This and the helpers below post a named event straight to one element's state machine.
        /// </summary>
        public void ErrorMsg_ShowBorder()
        {
            _errorMsg.StateMachine.PostEvent(new ParamEvent<FastString>((FastString)"showBorder"));
        }

        public void ErrorMsg_Hide()
        {
            _errorMsg.StateMachine.PostEvent(new ParamEvent<FastString>((FastString)"hide"));
        }

        public void ErrorMsg_Show()
        {
            _errorMsg.StateMachine.PostEvent(new ParamEvent<FastString>((FastString)"show"));
        }

        public void SendBtn_Up()
        {
            _sendBtn.StateMachine.PostEvent(new ParamEvent<FastString>((FastString)"up"));
        }

        public void SendBtn_Dis()
        {
            _sendBtn.StateMachine.PostEvent(new ParamEvent<FastString>((FastString)"dis"));
        }

        public void FConnectBtn_Up2()
        {
            _fConnectBtn.StateMachine.PostEvent(new ParamEvent<FastString>((FastString)"up2"));
        }

        public void FConnectBtn_Up()
        {
            _fConnectBtn.StateMachine.PostEvent(new ParamEvent<FastString>((FastString)"up"));
        }

        /// <summary>
        /// ErrorMsgText, bonus and both BtnName labels are searched under their parent elements, so
        /// each parent must be found before its child.
        /// </summary>
        protected override void InitializeComponents()
        {
            _errorMsg = _sceneObject.FindById<SceneObject>((FastString)"ErrorMsg");
            _sendBtn = _sceneObject.FindById<Button>((FastString)"SendBtn");
            _fConnectBtn = _sceneObject.FindById<Button>((FastString)"FConnectBtn");
            _titleText = _sceneObject.FindById<TextSceneObject>((FastString)"TitleText");
            _line3 = _sceneObject.FindById<TextSceneObject>((FastString)"line3");
            _line2 = _sceneObject.FindById<TextSceneObject>((FastString)"line2");
            _line1 = _sceneObject.FindById<TextSceneObject>((FastString)"line1");
            _line0 = _sceneObject.FindById<TextSceneObject>((FastString)"line0");
            _eMailText = _sceneObject.FindById<TextEdit>((FastString)"EMailText");
            _closeBtn = _sceneObject.FindById<Button>((FastString)"CloseBtn");
            _errorMsgText = _errorMsg.FindById<TextSceneObject>((FastString)"ErrorMsgText");
            _bonus = _fConnectBtn.FindById<TextSceneObject>((FastString)"bonus");
            _sendBtnBtnName = _sendBtn.FindById<TextSceneObject>((FastString)"BtnName");
            _fConnectBtnBtnName = _fConnectBtn.FindById<TextSceneObject>((FastString)"BtnName");
            base.InitializeComponents();
        }
	}
}
