/*
 * Shows a popup announcing a newly unlocked machine and reports through its bool result whether
 * the player chose to play it right away. InitializeComponents looks up the widgets, OnInitialized
 * wires the buttons, and the caller then calls SetUnlockedGame to fill in the text, the button
 * layout and the game icon. The isReadyToRun value given there is kept and becomes the main
 * button's result, so true comes back only for a game that can run now. The later button closes
 * with false, and so does the base class's handler for CloseBtn.
 */
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using BrivaRix.Common.Utils;

namespace BrivaRix.Common.Screens.Popups
{
    [SceneResource("Popups/sceneGameUnlocked.object", ScreenConstructor.SharedCM)]
    public class NewMachineUnlockedPopup : Popup<bool>
    {
        /// <summary>
        /// Result of the main button; set by SetUnlockedGame and false until then.
        /// </summary>
        private bool _isReadyToPlay;
        private readonly IGameIconFactory _gameiconFactory;

        public NewMachineUnlockedPopup(IContentManager popupContentManager, IGameIconFactory gameIconFactory) : base(popupContentManager, "sceneGameUnlocked.object")
        {
            _gameiconFactory = gameIconFactory;
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // Relies on InitializeComponents having already filled the button fields.
            _soundManager.Subscribe(_closeBtn);
            _laterBtn.Clicked += () => DoClose(false);
            // When the game isn't ready, the same button reads "OK" and closes with false, so
            // callers can treat true as "start the game".
            _playNewGameBtn.Clicked += () => DoClose(_isReadyToPlay);
        }

  	    protected override void InitializeComponents()
        {
            _titleText = _sceneObject.FindById<TextSceneObject>("TitleText");
            _line0 = _sceneObject.FindById<TextSceneObject>("line0");
            _icon = _sceneObject.FindById<SceneObject>("Icon");
            _btns = _sceneObject.FindById<SceneObject>("Btns");
            _closeBtn = _sceneObject.FindById<Button>("CloseBtn");
            _laterBtn = _btns.FindById<Button>("LaterBtn");
            _playNewGameBtn = _btns.FindById<Button>("PlayNewGameBtn");
            _laterBtnBtnName = _laterBtn.FindById<TextSceneObject>("BtnName");
            _playNewGameBtnBtnName = _playNewGameBtn.FindById<TextSceneObject>("BtnName");
            
            base.InitializeComponents();
        }

        public void SetUnlockedGame(int gameId, bool isReadyToRun)
        {
            _isReadyToPlay = isReadyToRun;

            // "two" and "one" are states of the Btns group that pick the button layout for each
            // case.
            if (isReadyToRun)
            {
                _playNewGameBtnBtnName.Text = "PLAY IT NOW";
                _btns.PostStateMachineEvent("two");
            }
            else
            {
                _playNewGameBtnBtnName.Text = "OK";
                _btns.PostStateMachineEvent("one");
            }

            _laterBtnBtnName.Text = "LATER";

            // The factory is null when the popup is built with the one-argument constructor, and
            // then the icon area is left as it is.
            if (_gameiconFactory != null)
            {
                var button = _gameiconFactory.GetMachineIcon(gameId, false);
                if (button != null)
                {
                    button.IsTouchable = false;
                    // Old icon children are detached but not disposed by this popup. The new icon
                    // is made non-touchable, so it only shows the game and does not react to
                    // touches.
                    _icon.RemoveAllChildren(ComponentRemoveMode.DoNotDispose);
                    _icon.AddChild(button);
                }
            }
        }

        protected TextSceneObject _titleText;
        protected TextSceneObject _line0;
        protected SceneObject _icon;
        protected SceneObject _btns;
        protected Button _closeBtn;
        protected Button _laterBtn;
        protected Button _playNewGameBtn;
        protected TextSceneObject _laterBtnBtnName;
        protected TextSceneObject _playNewGameBtnBtnName;
        
        
        
        /// <summary>
        /// Builds the popup without an icon factory, so SetUnlockedGame sets texts and buttons but
        /// adds no icon.
        /// </summary>
        public NewMachineUnlockedPopup(IContentManager contentManager)
            : base(contentManager, "sceneGameUnlocked.object")
        { 
        }
        
        /// <summary>
        /// Posts the same "two" and "one" events that SetUnlockedGame sends to the button group,
        /// directly through its state machine.
        /// </summary>
        public void Btns_Two()
        { 
            _btns.StateMachine.PostEvent(new ParamEvent<FastString>("two"));
        }
        
        public void Btns_One()
        { 
            _btns.StateMachine.PostEvent(new ParamEvent<FastString>("one"));
        }
        
    }
}
