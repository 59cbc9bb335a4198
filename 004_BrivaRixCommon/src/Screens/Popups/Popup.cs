using Evtero.Content;
using Evtero.SceneV2.Widgets;
using XLog;

namespace BrivaRix.Common.Screens.Popups
{
    public abstract class Popup : Screen, IPopup
    {
        protected static Logger Log = LogManager.Default.GetLogger(typeof (Popup).Name);

        
        public void SetShown()
        {
            OnShow();
        }

        public virtual void OnShow()
        { }

        protected Popup(string path, string sceneName, IHierarchicContentManager commonContentManager = null) : base(path, sceneName, commonContentManager)
        { }

        protected Button _closePopupButton;

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // Optional: a scene without "CloseBtn" gets no close wiring. This assumes that any
            // "CloseBtn" found is a Button.
            _closePopupButton = (Button)_sceneObject.FindById("CloseBtn");
            if (_closePopupButton != null)
            {
                _soundManager.Subscribe(_closePopupButton);
                _closePopupButton.Clicked += OnClosePopupCliked;
            }

            // Runs after the base initialization so the scene models exist when they are
            // positioned.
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
