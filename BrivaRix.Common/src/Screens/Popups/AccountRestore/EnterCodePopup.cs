/*
 * A popup that takes a restore token typed by the user and raises EnterTokenClick with it. When
 * the user asks for a token instead, it raises KeepYourCoinsClick and closes. InitializeComponents
 * finds the elements by id. OnInitialized then gives them fixed texts and click handlers and makes
 * the first cancellation source. Each OnShow empties the field, hides the error and binds the
 * virtual keyboard. NotifyInvalidToken shows an error and waits six seconds before the border
 * state, unless a later send click cancels the wait by replacing the source.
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
	[SceneResource("Popups/sceneEnterCode.object", ScreenConstructor.SharedCM)]
	public class EnterCodePopup:Popup<AccountRestorePopupResult>
	{
	    /// <summary>
	    /// Only the two-argument constructor sets this, yet OnShow, OnClosing and both click
	    /// handlers call it.
	    /// </summary>
	    private readonly VirtualKeyboardController _virtualKeyboardController;
        /// <summary>
        /// Both events start with empty handlers, so raising them needs no null check when nothing
        /// has subscribed.
        /// </summary>
        public event Action<string> EnterTokenClick = a => { };
        public event Action KeepYourCoinsClick = () => { };
        /// <summary>
        /// Set in Dispose and read after the six-second wait, so nothing is posted to a disposed
        /// popup.
        /// </summary>
        private bool _isDisposed = false;
        /// <summary>
        /// Cancelled and replaced on each send click; a running NotifyInvalidToken keeps the token
        /// it started with.
        /// </summary>
        private CancellationTokenSource _validationCancellationTokenSource;

        protected SceneObject _errorMsg;
        protected TextSceneObject _titleText;
        protected TextSceneObject _line3;
        protected TextSceneObject _line2;
        protected TextSceneObject _line1;
        protected TextSceneObject _line0;
        protected TextSceneObject _line5;
        protected TextSceneObject _line4;
        protected TextEdit _eMailText;
        protected Button _sendBtn;
        protected Button _needTokenBtn;
        protected Button _closeBtn;
        protected TextSceneObject _errorMsgText;
        protected TextSceneObject _sendBtnBtnName;
        protected TextSceneObject _needTokenBtnBtnName;

        /// <summary>
        /// Unlike the one-argument constructor, this one also stores the keyboard controller.
        /// </summary>
        public EnterCodePopup(IContentManager popupContentManager, VirtualKeyboardController virtualKeyboardController):
		base(popupContentManager, "sceneEnterCode.object"){
            _virtualKeyboardController = virtualKeyboardController;
        }

        /// <summary>
        /// Only line0 to line3 receive text here; line4 and line5 are found but not written by this
        /// class.
        /// </summary>
        protected override void OnInitialized()
        {
            _sendBtnBtnName.Text = "RESTORE";
            _needTokenBtnBtnName.Text = "Click here to request a token";
            _soundManager.Subscribe(_needTokenBtn);
            _needTokenBtn.Clicked += NeedTokenBtn_OnClicked;

            _line0.Text = "Please enter the latest token that was sent to your email.";
            _line1.Text = "Remember that once your account details ";
            _line2.Text = "have been restored here your balance and level ";
            _line3.Text = "will no longer be available on your old device.";
            // The field holds at most 15 characters.
            _eMailText.MaxLength = 15;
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
        /// Being async void, callers cannot await it, and cancellation is swallowed. For example,
        /// if RESTORE is clicked three seconds in, the old source is cancelled, the wait throws and
        /// the border state is skipped.
        /// </summary>
        public async void NotifyInvalidToken()
        {
            try
            {
                // Ends at once if the current source is already cancelled, before the text
                // changes.
                _validationCancellationTokenSource.Token.ThrowIfCancellationRequested();

                _errorMsgText.Text = "Please provide a valid token!";
                _errorMsg.PostStateMachineEvent("show");
                // The token is taken now, so cancelling this source ends this wait even after the
                // field holds a newer source.
                await GameTimer.Wait(TimeSpan.FromSeconds(6), _validationCancellationTokenSource.Token);

                // The popup may have been disposed during the six seconds.
                if (!_isDisposed)
                {
                    _errorMsg.PostStateMachineEvent("showBorder");
                }
            }
            catch (OperationCanceledException) { }
        }

        /// <summary>
        /// The old source is cancelled before the new one is stored, ending any pending error wait.
        /// The error is hidden before subscribers get the text, so a new NotifyInvalidToken call
        /// uses the fresh source.
        /// </summary>
        private void SendBtn_OnClicked()
        {
            _virtualKeyboardController.HideKeyboard();
            _validationCancellationTokenSource.Cancel();
            _errorMsg.PostStateMachineEvent("hide");
            _validationCancellationTokenSource = new CancellationTokenSource();
            EnterTokenClick(_eMailText.Text);
        }

        /// <summary>
        /// Unbinds the keyboard before the base closing logic runs.
        /// </summary>
        protected override void OnClosing()
        {
            _virtualKeyboardController.Clear(_eMailText);
            base.OnClosing();
        }

        /// <summary>
        /// Subscribers of KeepYourCoinsClick run while the popup is still open. The result is
        /// Close, the same value the close button gives.
        /// </summary>
        private async void NeedTokenBtn_OnClicked()
        {
            _virtualKeyboardController.HideKeyboard();
            KeepYourCoinsClick();
            DoClose(AccountRestorePopupResult.Close);
        }

        protected override void  OnClosePopupCliked()
        {
            DoClose(AccountRestorePopupResult.Close);
        }

        protected override void Dispose(bool disposing)
        {
            _isDisposed = true;
            base.Dispose(disposing);
        }

        /// <summary>
        /// This constructor leaves the keyboard controller unset.
        /// </summary>
        public EnterCodePopup(IContentManager contentManager)
            : base(contentManager, "sceneEnterCode.object")
        {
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

        /// <summary>
        /// ErrorMsgText and both BtnName labels are searched under their parent elements, so each
        /// parent must be found first.
        /// </summary>
        protected override void InitializeComponents()
        {
            _errorMsg = _sceneObject.FindById<SceneObject>((FastString)"ErrorMsg");
            _titleText = _sceneObject.FindById<TextSceneObject>((FastString)"TitleText");
            _line3 = _sceneObject.FindById<TextSceneObject>((FastString)"line3");
            _line2 = _sceneObject.FindById<TextSceneObject>((FastString)"line2");
            _line1 = _sceneObject.FindById<TextSceneObject>((FastString)"line1");
            _line0 = _sceneObject.FindById<TextSceneObject>((FastString)"line0");
            _line5 = _sceneObject.FindById<TextSceneObject>((FastString)"line5");
            _line4 = _sceneObject.FindById<TextSceneObject>((FastString)"line4");
            _eMailText = _sceneObject.FindById<TextEdit>((FastString)"EMailText");
            _sendBtn = _sceneObject.FindById<Button>((FastString)"SendBtn");
            _needTokenBtn = _sceneObject.FindById<Button>((FastString)"NeedTokenBtn");
            _closeBtn = _sceneObject.FindById<Button>((FastString)"CloseBtn");
            _errorMsgText = _errorMsg.FindById<TextSceneObject>((FastString)"ErrorMsgText");
            _sendBtnBtnName = _sendBtn.FindById<TextSceneObject>((FastString)"BtnName");
            _needTokenBtnBtnName = _needTokenBtn.FindById<TextSceneObject>((FastString)"BtnName");
            base.InitializeComponents();
        }
	}
}
