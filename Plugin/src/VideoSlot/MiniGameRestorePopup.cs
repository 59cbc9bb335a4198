/*
 * A popup that offers to resume an interrupted bonus round. Pressing Play removes every
 * SendCloseRequest subscriber, raises MiniGameRestoreEvent and then closes the popup, so a later
 * CloseRequest forwards nothing. With a debugger attached, the popup also gets a close control.
 */
using Evtero;
using Slots.Flash;
using Slots.Common;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Evtero.Content;

namespace Plugin.VideoSlot {
	internal class MiniGameRestorePopup : Popup {
	    public delegate void MiniGameRestoreHandler();
		public event MiniGameRestoreHandler MiniGameRestoreEvent;

		public event System.EventHandler SendCloseRequest;

		public MiniGameRestorePopup(SlotsGame game, IContentManager commonContentManager, string package, bool isPlayToReplay) :
		base(game, commonContentManager,
			new PopupConfig(package, "sceneBonusRecovery.object", "CloseBtn", "true", true),
			null) {

			Button playButton = m_scene.FindById<Button>("PlayBtn");
			playButton.Clicked += delegate() {
				this.SendCloseRequest = null;
				// The event is invoked without a null check, so a handler must be subscribed
				// before Play can be pressed.
				this.MiniGameRestoreEvent();
				this.FireClose();
			};
			playButton.FindById<TextSceneObject>("BtnName").TextLineRenderer.Text = "PLAY";

			string textPrefix = "";
			// When true, the title reads "REPLAY BONUS SAVED!" instead of "BONUS SAVED!".
			if (isPlayToReplay) {
				textPrefix = "REPLAY ";
			}
			m_scene.FindById<TextSceneObject>("TitleText").TextLineRenderer.Text = textPrefix + "BONUS SAVED!";
			m_scene.FindById<TextSceneObject>("line0").TextLineRenderer.Text = "Your bonus ended unxpectedly,";
			m_scene.FindById<TextSceneObject>("line1").TextLineRenderer.Text = "tap PLAY to continue.";
			if (System.Diagnostics.Debugger.IsAttached) {
				Button closeButton = m_scene.FindById<Button>("CloseBtn");
				if (closeButton != null) {
					closeButton.IsTouchable = true;
					closeButton.Visible = true;
				} else {
					SceneObject container = m_scene.FindById<SceneObject>("container");
					SceneObjectModel containerModel = container.Model;
					SceneObject sceneObject = new SceneObject(game, m_scene.ContentManager);
					sceneObject.Model.Size = new Size((int) (containerModel.Size.Width * 0.1), (int) (containerModel.Size.Height * 0.1));
					sceneObject.Model.Position = new Vector2D(containerModel.Size.Width * 0.9f, 0.0f);
					Utils.BuildButton(sceneObject, FireClose, false);
					container.AddChild(sceneObject);
				}
			}
		}

		/// <summary>
		/// Raises SendCloseRequest only if someone is still subscribed.
		/// </summary>
		public void CloseRequest() {
			if (this.SendCloseRequest != null)
				this.SendCloseRequest(this, System.EventArgs.Empty);
		}
	}
}
