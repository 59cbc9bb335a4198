using System;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.States;

namespace BrivaRix.Common.Screens.Popups
{
	/// <summary>
	/// Inner win popup for N of a kind in a row, built from the slot's scene path. Run shows the
	/// count and plays the state named after it ("5_kind"), or "show" when the scene has none, and
	/// closes when the "static" state is reached.
	/// </summary>
	public class NKindeInRowPopup : InnerPopup<Unit>
	{
		private TextSceneObject _countText;

		public event Action Show = () => { };

		public NKindeInRowPopup(IContentManager popupContentManager, string scenePath)
			: base(popupContentManager, scenePath)
		{
		}

		protected override void InitializeComponents()
		{
			base.InitializeComponents();
			// The count label is optional in the scene.
			_countText = _sceneObject.BFSearch<TextSceneObject>("count_text");
		}

		public override void OnShow()
		{
			Show.Invoke();
		}

		public void Run(int count)
		{
			if (_countText != null)
			{
				_countText.Text = count.ToString();
			}

			// Resetting to "empty" first makes the animation start fresh.
			_sceneObject.PostStateMachineEvent("empty");
			var stateShow = _sceneObject.StateMachine.FindStateById<State>(string.Format("{0}_kind", count))
				?? _sceneObject.StateMachine.FindStateById<State>("show");
			var stateHide = _sceneObject.StateMachine.FindStateById<State>("static");
			global::Plugin.Utils.SubscribeFireOnceEvent(a => stateHide.EnterAction.Done += a, a => stateHide.EnterAction.Done -= a, OnClosePopupCliked);
			_sceneObject.PostStateMachineEvent(stateShow.Id);
		}
	}
}
