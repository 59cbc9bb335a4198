/*
 * Drives the login screen through its splash, login and loading states and collects the player's
 * choice of Facebook or guest login. LoginPromt switches to the login state, prepares the connect
 * button with an optional coin bonus, and returns a task that is completed by the first click on
 * the connect or later button. Clicks throw if LoginPromt has not been called yet. Advance sets a
 * target for the loading bar and Update eases the mask's horizontal scale toward it each frame.
 * SwitchToState resets both, so the mask is searched again on the next Advance.
 */
using System;
using System.Threading.Tasks;
using Slots.Common.Authentication.Model;
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Slots.Common.Helpers;
using Slots.Common.Utils;
using BrivaRix.Common.Utils;
using BrivaRix.Common.Screens.Popups;

namespace BrivaRix.Common.Screens
{
    [SceneResource("Login/scene.object", ScreenConstructor.SharedCM)]
    public class LoginScreen : Screen
    {
        /// <summary>
        /// Events posted to the root scene's state machine through SwitchToState.
        /// </summary>
        public static class State
        {
            internal static readonly FastString Splash = FastString.Make("splash");
            internal static readonly FastString Login = FastString.Make("login");
            internal static readonly FastString Loading = FastString.Make("loading");
        }

        /// <summary>
        /// Events posted to the connect button; LoginPromt picks WithBonus when the coin amount is
        /// positive.
        /// </summary>
        public static class FacebookButtonState
        {
            internal static readonly FastString Normal = FastString.Make("up");
            internal static readonly FastString WithBonus = FastString.Make("up2");
        }

        protected SceneObject _loader;
        protected Button _connectBtn;
        protected Button _laterBtn;
        protected TextSceneObject _bonus;
        protected TextSceneObject _btnName;
        /// <summary>
        /// Found lazily by Advance and cleared by SwitchToState; Update does nothing while it is
        /// null.
        /// </summary>
        MaskSceneObject _progressMask;
        /// <summary>
        /// The target fill fraction that Update eases the mask toward.
        /// </summary>
        float _progress;
        /// <summary>
        /// Replaced on every LoginPromt call; TrySetResult lets only the first click complete it.
        /// </summary>
        TaskCompletionSource<CredentialType> _loginPromtSource;

        public LoginScreen(IHierarchicContentManager commonContentManager)
            : base("Login", "scene.object", commonContentManager)
        {
           
        }

        /// <summary>
        /// The bonus text starts hidden; only LoginPromt with a positive coin amount shows it.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            _bonus.Visible = false;
            _soundManager.Subscribe(_connectBtn);
            _soundManager.Subscribe(_laterBtn);
            // The handlers read the field at click time, so they always complete the source from
            // the latest LoginPromt call.
            _connectBtn.Clicked += () =>
                {
                    if (_loginPromtSource == null)
                        throw new InvalidOperationException("Call LoginPromt() first");
                    _loginPromtSource.TrySetResult(CredentialType.Facebook);
                };
            _laterBtn.Clicked += () =>
                {
                    if (_loginPromtSource == null)
                        throw new InvalidOperationException("Call LoginPromt() first");
                    _loginPromtSource.TrySetResult(CredentialType.Guest);
                };
        }

        protected override bool PreserveAspectRation
        {
            get { return true; }
        }

        /// <summary>
        /// Resets the progress target and drops the cached mask, so the next Advance finds the mask
        /// again and starts it from zero.
        /// </summary>
        public void SwitchToState(FastString state)
        {
            _sceneObject.PostStateMachineEvent(state);
            _progress = 0.0f;
            _progressMask = null;
        }

        /// <summary>
        /// A positive amount selects the bonus button state and writes "+" followed by the
        /// comma-separated amount. Zero or less posts the normal state and leaves the bonus text's
        /// visibility unchanged.
        /// </summary>
        public Task<CredentialType> LoginPromt(double coins)
        {
            SwitchToState(LoginScreen.State.Login);
            
            var behaviour = coins > 0 ? LoginScreen.FacebookButtonState.WithBonus : LoginScreen.FacebookButtonState.Normal;
            if (coins > 0)
            {
                _connectBtn.FindById<TextSceneObject>("bonus").Text = string.Format("+{0} coins", coins.ToCommaSeparatedString());
                _bonus.Visible = true;
            }
            _connectBtn.PostStateMachineEvent(behaviour);
            _loginPromtSource = new TaskCompletionSource<CredentialType>();
            return _loginPromtSource.Task;
        }

        /// <summary>
        /// First sets the mask to the previous target, then stores t. Each call therefore snaps the
        /// bar to where the last call aimed, and Update eases toward t. Example: Advance(0.3) then
        /// Advance(0.6) snaps to 0.3, and Update then moves toward 0.6. The first call after a
        /// reset uses the first mask in the scene.
        /// </summary>
        public void Advance(float t)
        {
            if (_progressMask == null)
            {
                _progressMask = _sceneObject.FindByType<MaskSceneObject>()[0];
                _progressMask.MaskModel.Scale = new Vector2D(0.0f, 1.0f);
            }
            _progressMask.MaskModel.Scale = new Vector2D(_progress, 1.0f);
            _progress = t;
        }

        /// <summary>
        /// Each frame the scale moves by the remaining gap multiplied by the elapsed seconds.
        /// Example: scale 0.2, target 0.6 and 0.5 s elapsed gives 0.2 + 0.4 × 0.5 = 0.4. Math.Min
        /// keeps it from passing a higher target, and snaps it straight down when the target is
        /// lower.
        /// </summary>
        public void Update(GameTime time)
        {
            if (_progressMask != null)
            {
                var value = _progressMask.MaskModel.Scale.X + (_progress - _progressMask.MaskModel.Scale.X) * (float)time.ElapsedTime.TotalSeconds;
                value = Math.Min(_progress, value);
                _progressMask.MaskModel.Scale = new Vector2D(value, 1.0f);
            }
        }

        /// <summary>
        /// Uses the given content manager as shared, so disposing the screen does not dispose that
        /// manager.
        /// </summary>
        public LoginScreen(IContentManager contentManager)
            : base(contentManager, "scene.object")
        {
        }

        /// <summary>
        /// Same effect as posting FacebookButtonState.WithBonus to the button.
        /// </summary>
        public void ConnectBtn_Up2()
        {
            _connectBtn.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("up2")));
        }

        public void ConnectBtn_Up()
        {
            _connectBtn.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("up")));
        }

        /// <summary>
        /// Called by Screen.Load before OnInitialized, which subscribes to these buttons. All of
        /// them are found under the Loader object.
        /// </summary>
        protected override void InitializeComponents()
        {
            _loader = _sceneObject.FindById<SceneObject>(FastString.Make("Loader"));
            _connectBtn = _loader.FindById<Button>(FastString.Make("ConnectBtn"));
            _laterBtn = _loader.FindById<Button>(FastString.Make("LaterBtn"));
            _bonus = _connectBtn.FindById<TextSceneObject>(FastString.Make("bonus"));
            _btnName = _connectBtn.FindById<TextSceneObject>(FastString.Make("BtnName"));

            base.InitializeComponents();
        }
    }
}
