/*
 * Base for lobby popups. After the screen initializes, it wires the scene's CloseBtn, if there is
 * one, to play sounds and call OnClosePopupCliked, then centers the popup in the lobby. SetShown
 * forwards to the OnShow hook that subclasses override.
 */
using Evtero.Content;
using Evtero.SceneV2.Widgets;
using XLog;

namespace BrivaRix.Common.Screens.Popups
{
    public abstract class Popup : Screen, IPopup
    {
        /// <summary>
        /// One logger is shared by every popup type and named after this base class.
        /// </summary>
        protected static Logger Log = LogManager.Default.GetLogger(typeof (Popup).Name);

        
        public void SetShown()
        {
            OnShow();
        }

        public virtual void OnShow()
        { }

        protected Popup(string path, string sceneName, IHierarchicContentManager commonContentManager = null) : base(path, sceneName, commonContentManager)
        { }

        protected Button Close;

        // The close button under the name the popups of a result type use (their Close is the
        // result event).
        protected Button _closePopupButton
        {
            get { return Close; }
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // The explicit cast passes null through when no CloseBtn exists, but throws if the
            // found object is not a Button.
            Close = (Button)_sceneObject.FindById("CloseBtn");
            if (Close != null)
            {
                _soundManager.Subscribe(Close);
                Close.Clicked += OnClosePopupCliked;
            }

            // Centering runs even without a close button; subclasses can override CenteredPopUp to
            // change placement.
            CenteredPopUp();
        }

        protected virtual void CenteredPopUp()
        {
            Static.DeviceScreen.CenterPopupInLobby(SceneObject.Model, _sceneObject.Model);
        }

        protected abstract void OnClosePopupCliked();

        protected Popup(IContentManager sharedContentManager, string sceneName) : base(sharedContentManager, sceneName)
        { }
    }
}
