/*
 * Asks the user to confirm downloading a named machine, with a bool result: OK closes with true
 * and CANCEL with false. InitializeComponents resolves the scene objects. OnInitialized fills the
 * fixed title, lines and button labels and blanks line1. The MachineName setter later writes the
 * name into that blank line. The *_Up and *_Dis methods post state events to the two buttons.
 */
using System;
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.SceneV2.Widgets;
using Evtero.Scene;
using TextSceneObject = Evtero.Scene.TextSceneObject;

namespace BrivaRix.Common.Screens.Popups
{
	[SceneResource ("Popups/sceneMachineDownload.object", ScreenConstructor.SharedCM)]
	public class MachineDownloadPopup : Popup<bool>
	{
		private string _machineName;
		protected TextSceneObject _line2;
		protected TextSceneObject _line1;
		protected TextSceneObject _titleText;
		protected TextSceneObject _line0;
		protected Button _cancelBtn;
		protected Button _okBtn;
		protected Button _closeBtn;
		protected TextSceneObject _cancelBtnBtnName;
		protected TextSceneObject _okBtnBtnName;

		protected override void OnInitialized()
		{
			base.OnInitialized();
            _soundManager.Subscribe(_okBtn);
            _soundManager.Subscribe(_cancelBtn);
			_okBtn.Clicked += () => DoClose(true);
			_cancelBtn.Clicked += () => DoClose(false);
			_titleText.Text = "DOWNLOAD?";
			_line0.Text = "Tap ‘OK’ to add and play";
			// Left empty as the slot for the machine name. A MachineName set before this runs
			// would be wiped by this assignment.
			_line1.Text = "";
			_line2.Text = "on your device.";
			_okBtnBtnName.Text = "OK";
			_cancelBtnBtnName.Text = "CANCEL";
		}

		public string MachineName
		{
			get { return _machineName; }
			// The setter also writes line1, so it needs _line1 resolved by InitializeComponents. A
			// null value is stored and passed straight to Text.
			set
			{
				_machineName = value;

				_line1.Text = _machineName;
			}
		}

		public MachineDownloadPopup(IContentManager contentManager) : base(contentManager, "sceneMachineDownload.object") 
		{

		}



		public void CancelBtn_Up()
		{
			// Posts "up" to the cancel button's state machine. CancelBtn_Dis sends "dis", and the
			// OkBtn pair does the same for the OK button.
			_cancelBtn.StateMachine.PostEvent(new ParamEvent<FastString>("up"));
		}

		public void CancelBtn_Dis()
		{
			_cancelBtn.StateMachine.PostEvent(new ParamEvent<FastString>("dis"));
		}

		public void OkBtn_Up()
		{
			_okBtn.StateMachine.PostEvent(new ParamEvent<FastString>("up"));
		}

		public void OkBtn_Dis()
		{
			_okBtn.StateMachine.PostEvent(new ParamEvent<FastString>("dis"));
		}

		protected override void InitializeComponents()
		{
            _line2 = _sceneObject.FindById<TextSceneObject>("line2");
            _line1 = _sceneObject.FindById<TextSceneObject>("line1");
            _titleText = _sceneObject.FindById<TextSceneObject>("TitleText");
            _line0 = _sceneObject.FindById<TextSceneObject>("line0");
            _cancelBtn = _sceneObject.FindById<Button>("CancelBtn");
            _okBtn = _sceneObject.FindById<Button>("OkBtn");
            _closeBtn = _sceneObject.FindById<Button>("CloseBtn");
            // Both buttons have a BtnName child, so each label is searched under its own button
            // rather than the whole scene.
            _cancelBtnBtnName = _cancelBtn.FindById<TextSceneObject>("BtnName");
            _okBtnBtnName = _okBtn.FindById<TextSceneObject>("BtnName");
            base.InitializeComponents();
		}
	}
}
