/*
 * Shows the bonus recovery message as an inner popup that returns a bool. The scene comes from the
 * shared content manager. InitializeComponents looks up its text objects and buttons by id, and
 * OnInitialized then wires the play button to close the popup. PlayBtn_Up and PlayBtn_Dis switch
 * the play button between its "up" and "dis" states.
 */
using BrivaRix.Common.Screens.SceneConstructors;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;

namespace BrivaRix.Common.Screens.Popups
{
    // sceneBonusRecovery.object
    [SceneResource(@"Popups/sceneBonusRecovery.object", ScreenConstructor.SharedCM)]

    public class BonusRecoveryPopup : InnerPopup<bool>
	{
        /// <summary>
        /// Closes with true on play. Closing through the close button is left to the base popup.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();

            _playBtn.Clicked += () => DoClose(true);
        }

        /// <summary>
        /// Hands the scene file name and contentManager to the base popup.
        /// </summary>
        public BonusRecoveryPopup(IContentManager contentManager) : base(contentManager, "sceneBonusRecovery.object"){}
        
		// sceneBonusRecovery.object
		public void PlayBtn_Up() { _playBtn.StateMachine.PostEvent(new ParamEvent< FastString >(FastString.Empty + "up")); }
		// sceneBonusRecovery.object
		public void PlayBtn_Dis() { _playBtn.StateMachine.PostEvent(new ParamEvent< FastString >(FastString.Empty + "dis")); }
        
        protected TextSceneObject _line1;
        protected TextSceneObject _line0;
        protected TextSceneObject _titleText;
        protected Button _playBtn;
        protected Button _closeBtn;
        protected TextSceneObject _btnName;
        
        /// <summary>
        /// _btnName is looked up inside _playBtn, so _playBtn has to be found first.
        /// </summary>
        protected override void InitializeComponents()
        {
		    // These ids must match object names in sceneBonusRecovery.object.
		    _line1 = _sceneObject.FindById< TextSceneObject >(@"line1");
		    _line0 = _sceneObject.FindById< TextSceneObject >(@"line0");
		    _titleText = _sceneObject.FindById< TextSceneObject >(@"TitleText");
		    _playBtn = _sceneObject.FindById< Button >(@"PlayBtn");
		    _closeBtn = _sceneObject.FindById< Button >(@"CloseBtn");
		    _btnName = _playBtn.FindById< TextSceneObject >(@"BtnName");
            // The base call runs only after every field here has been assigned.
            base.InitializeComponents();
        }
    }
}
