/*
 * Plays an extra-win animation inside a host popup and closes itself when the animation reaches
 * its static state. Init resets the scene to empty, watches the static state's entry action, and
 * starts the state named by stateAnim. The close result is true only if a share checkbox exists
 * and is ticked.
 */
using System;
using Evtero;
using Evtero.Content;
using Evtero.SceneV2.Widgets;
using BrivaRix.Common.Utils;


namespace BrivaRix.Common.Screens.Popups
{
	public class CustomExtraWinPopup
		: InnerPopup<System.Boolean>
	{
		// Components
		private readonly string _stateAnim;
		
		private readonly bool _isSharingActive;
		
		private readonly bool _isSharingEnabled;
		
		private Evtero.SceneV2.Widgets.CheckBox _checkBox;
		
		/// <summary>
		/// Popup show callback
		/// </summary>
		public event System.Action Show;
		
		public CustomExtraWinPopup(IContentManager popupContentManager, string path, string stateAnim, bool isSharingActive, bool isSharingEnabled)
			: base(popupContentManager, path)
		{
			_stateAnim = stateAnim;
			_isSharingActive = isSharingActive;
			_isSharingEnabled = isSharingEnabled;
		}
	
		public override void OnShow()
		{
			if (Show != null)
			{
				Show();
			}
		}

		protected override void InitializeComponents()
		{
			base.InitializeComponents();
			_checkBox = _scene.BFSearch<CheckBox>("share_checkbox");
			if (_checkBox != null)
			{
				_checkBox.Down = _isSharingEnabled;
				if (!_isSharingActive)
				{
					global::Plugin.Utils.SetVisibility(_checkBox, false);
					// The checkbox is hidden when sharing is inactive, and hidden again each time
					// it becomes active, so a later activation does not show it.
					_checkBox.ActiveChanged += updateable =>
					{
						if (_checkBox.Active)
							global::Plugin.Utils.SetVisibility(_checkBox, false);
					};
				}
			}
		}
		
		public void Init()
		{
			_sceneObject.PostStateMachineEvent("empty");
			var stateShow = _sceneObject.StateMachine.FindStateById<Evtero.States.State>(_stateAnim);
			var stateHide = _sceneObject.StateMachine.FindStateById<Evtero.States.State>("static");
			// The helper receives an add action and a remove action for the static state's entry
			// Done event, plus OnClosePopupCliked as the handler, so reaching static closes the
			// popup.
			global::Plugin.Utils.SubscribeFireOnceEvent(
				act => 
					{
						stateHide.EnterAction.Done += act;
					},
				act =>
					{
						stateHide.EnterAction.Done -= act;
					},
				OnClosePopupCliked);
			
			_sceneObject.PostStateMachineEvent(stateShow.Id);
		}
		
		/// <summary>
		/// Releases the popup's scene.
		/// </summary>
		public void Release()
		{
			SceneObject.Release();
		}

		protected override void OnClosePopupCliked()
		{
			DoClose(_checkBox != null && _checkBox.Down);
		}
	}
}
