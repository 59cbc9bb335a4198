/*
 * Runs a mystery-box popup. On show it posts the "hide" and then the "start" states. A tap on the
 * unlock button disables further touches and raises OnTapBoxAction. Outside code then calls either
 * StartAnimation with the win amount or ProcessError. Entering the "finish" state, or calling
 * ProcessError, closes the popup with true through OnClosePopupCliked, which Dispose unhooks.
 */
using System;
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Evtero.States;
using Plugin.Common;

namespace BrivaRix.Common.Screens.Popups.MysteryGift
{
	[SceneResource("Popups/MysteryGift/scene.object", ScreenConstructor.SharedCM)]
	public class MysteryGiftPopup : Popup<bool>
	{
		/// <summary>
		/// Starting with an empty delegate lets the click handler invoke OnTapBoxAction with no
		/// null check, even when nothing has subscribed.
		/// </summary>
		public event Action OnTapBoxAction = () => {};
		private State _stateAnimation;
		private State _stateHide;
		private State _stateFallDown;

		protected Button _unlockedBtn;
		protected TextSceneObject _winText;

		public MysteryGiftPopup() : base("Popups/MysteryGift", "scene.object") { }

		public MysteryGiftPopup(IContentManager contentManager) : base(contentManager, "scene.object") { }

		protected override void OnInitialized()
		{
			base.OnInitialized();
			// Despite its name, _stateAnimation holds the "finish" state, and entering it ends the
			// popup.
			_stateAnimation = _sceneObject.StateMachine.FindStateById<State>(FastString.Make("finish"));
			_stateHide = _sceneObject.StateMachine.FindStateById<State>(FastString.Make("hide"));
			_stateFallDown = _sceneObject.StateMachine.FindStateById<State>(FastString.Make("start"));
			_stateAnimation.EnterAction.Done += OnClosePopupCliked;
			_unlockedBtn.Clicked += () => {
				// Touch is turned off before the event is raised, so the box reacts to the first
				// tap only.
				_unlockedBtn.IsTouchable = false;
				OnTapBoxAction();
			};
		}

		protected override void Dispose(bool disposing)
		{
			_stateAnimation.EnterAction.Done -= OnClosePopupCliked;
			base.Dispose(disposing);
		}

		public override void OnShow()
		{
			// The hide event is posted before "start", so the fall-down sequence begins from the
			// hidden state.
			_sceneObject.StateMachine.PostEvent(new ParamEvent<FastString> (_stateHide.Id));
			_sceneObject.StateMachine.PostEvent(new ParamEvent<FastString> (_stateFallDown.Id));
		}

		public void StartAnimation(long totalWin)
		{
			// The amount is formatted and prefixed with "$" before the finish state is posted, so
			// the text is already set when that state plays.
			_winText.Text = "$" + StringFormater.StringSeparatedByCommaFromNumber(totalWin);
			_sceneObject.StateMachine.PostEvent(new ParamEvent<FastString> (_stateAnimation.Id));
		}

		public override bool OnNavigateBack()
		{
			// Back navigation is answered with true, and the popup does not close or change state.
			return true;
		}

		public void ProcessError()
		{
			// An error reuses the finish handler, so it skips the win display but still closes
			// with true.
			OnClosePopupCliked();
		}

		protected override void InitializeComponents()
		{
			_unlockedBtn = _sceneObject.FindById<Button>(FastString.Make("UnlockedBtn"));
			_winText = _sceneObject.FindById<TextSceneObject>(FastString.Make("WinText"));
			base.InitializeComponents();
		}
	}
}
