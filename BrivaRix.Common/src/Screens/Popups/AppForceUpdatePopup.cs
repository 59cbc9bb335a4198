/*
 * The force-update popup sets its message and button label in code. Its one wired control, the
 * upgrade button, closes the popup with true. No code here closes it with false, so the caller
 * cannot get a "later" choice from this popup.
 */
using BrivaRix.Common.Screens.SceneConstructors;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;

namespace BrivaRix.Common.Screens.Popups
{
    // sceneForceUpdate.object
	[SceneResource("Popups/sceneForceUpdate.object", ScreenConstructor.SharedCM)]

	public class AppForceUpdatePopup : Popup<bool>
	{
		protected override void OnInitialized()
		{
			base.OnInitialized();

			_line0.Text = "Please download the required upgrade";
			_btnName.Text = "UPGRADE";
			// The lambda passes true as the popup result each time the button is clicked.
			_upgradeBtn.Clicked += () => DoClose(true);
		}		

    	public AppForceUpdatePopup(IContentManager contentManager) : base(contentManager, "sceneForceUpdate.object") {}
		
        protected TextSceneObject _line1;
        protected TextSceneObject _line0;
        protected Button _upgradeBtn;
        protected TextSceneObject _btnName;
        
        protected override void InitializeComponents()
        {
		    _line1 = _sceneObject.FindById< TextSceneObject >(@"line1");
		    _line0 = _sceneObject.FindById< TextSceneObject >(@"line0");
		    _upgradeBtn = _sceneObject.FindById< Button >(@"UpgradeBtn");
		    _btnName = _upgradeBtn.FindById< TextSceneObject >(@"BtnName");
            base.InitializeComponents();
        }
    }
}
