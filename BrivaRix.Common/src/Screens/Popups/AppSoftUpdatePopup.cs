/*
 * The soft-update popup offers two choices. The update button closes it with true and the later
 * button closes it with false, so the caller can go on without upgrading. The text is set in
 * OnInitialized, which runs after InitializeComponents has filled the fields.
 */
using BrivaRix.Common.Screens.SceneConstructors;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;

namespace BrivaRix.Common.Screens.Popups
{
    // sceneSoftUpdate.object
	[SceneResource("Popups/sceneSoftUpdate.object", ScreenConstructor.SharedCM)]

	public class AppSoftUpdatePopup : Popup<bool>
	{
		protected override void OnInitialized()
		{
			base.OnInitialized();

			_line0.Text = "Please download the required upgrade";
			_laterBtnBtnName.Text = "LATER";
			_updateBtnBtnName.Text = "UPDATE";
			// true means the user chose to update, and false means the user chose later. The
			// Popup<bool> caller gets this value as the result.
			_updateBtn.Clicked += () => DoClose(true);
			_laterBtn.Clicked += () => DoClose(false);
		}

    	public AppSoftUpdatePopup(IContentManager contentManager) : base(contentManager, "sceneSoftUpdate.object") {}
		
        protected TextSceneObject _line1;
        protected TextSceneObject _line0;
        protected Button _updateBtn;
        protected Button _laterBtn;
        protected TextSceneObject _updateBtnBtnName;
        protected TextSceneObject _laterBtnBtnName;
        
        protected override void InitializeComponents()
        {
		    _line1 = _sceneObject.FindById< TextSceneObject >(@"line1");
		    _line0 = _sceneObject.FindById< TextSceneObject >(@"line0");
		    _updateBtn = _sceneObject.FindById< Button >(@"UpdateBtn");
		    _laterBtn = _sceneObject.FindById< Button >(@"LaterBtn");
		    // Both buttons have a child with the id "BtnName", so each label is looked up under
		    // its own button, not under the scene root.
		    _updateBtnBtnName = _updateBtn.FindById< TextSceneObject >(@"BtnName");
		    _laterBtnBtnName = _laterBtn.FindById< TextSceneObject >(@"BtnName");
            base.InitializeComponents();
        }
    }
}
