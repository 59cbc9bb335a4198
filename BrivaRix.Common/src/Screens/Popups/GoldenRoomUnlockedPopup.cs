/*
 * Shows a one-button golden-room popup with a bool result. InitializeComponents resolves the text
 * and button objects from the loaded scene by id. OnInitialized then wires the OK button to close
 * with true, and OnShow records an analytics event each time it is called.
 */
using Evtero;
using Evtero.Content;
using Evtero.SceneV2.Widgets;
using Slots.Common;
using Slots.Common.Analytics;
using Evtero.Scene;
using TextSceneObject = Evtero.Scene.TextSceneObject;

namespace BrivaRix.Common.Screens.Popups
{
	[SceneResource ("Popups/sceneGoldenRoom.object", ScreenConstructor.SharedCM)]
	public class GoldenRoomUnlockedPopup : Popup<bool>
	{
		protected TextSceneObject _line1;
		protected TextSceneObject _line0;
		protected TextSceneObject _titleText0;
		protected Button _okBtn;
		protected Button _closeBtn;
		protected TextSceneObject _btnName;

		protected override void OnInitialized ()
		{
			base.OnInitialized ();
			_soundManager.Subscribe (_okBtn);
			// Clicking OK passes true to DoClose. This depends on _okBtn having been filled by
			// InitializeComponents, since a null field here would throw.
			_okBtn.Clicked += () => DoClose (true);
		}

		public override void OnShow ()
		{
			// Runs ahead of base.OnShow on every show, not once per popup instance.
			Analytics.Instance.GoldenRoomUnlocked ();
			base.OnShow ();
		}

		public GoldenRoomUnlockedPopup (IContentManager contentManager) : base (contentManager, "sceneGoldenRoom.object")
		{
		}

		protected override void InitializeComponents ()
		{
			_line1 = _sceneObject.FindById<TextSceneObject> ("line1");
			_line0 = _sceneObject.FindById<TextSceneObject> ("line0");
			_titleText0 = _sceneObject.FindById<TextSceneObject> ("TitleText0");
			_okBtn = _sceneObject.FindById<Button> ("OkBtn");
			_closeBtn = _sceneObject.FindById<Button> ("CloseBtn");
			// Looked up inside the OK button rather than the whole scene, so the label is that
			// button's own BtnName child.
			_btnName = _okBtn.FindById<TextSceneObject> ("BtnName");
			base.InitializeComponents ();
		}
	}
}
