/*
 * Popup shown when a registered player enters a contest. InitializeComponents finds the title,
 * four text lines, the countdown text and the Play button by id; OnInitialized hides the last line
 * when asked and makes Play close with true. SetData fills the lines once, and SetTimeToFinish can
 * be called repeatedly with the remaining time to update the countdown.
 */
using Evtero.Content;
using Evtero.SceneV2.Widgets;
using Slots.Common.Utils;
using TextSceneObject = Evtero.Scene.TextSceneObject;

namespace BrivaRix.Common.Screens.Popups.Contests
{
	/// <summary>
	/// Shown when a registered player enters a contest machine: the contest name, its prize pool,
	/// the players already in and a countdown to its end. Play closes it.
	/// </summary>
	[SceneResource ("Popups/sceneContestEnter.object", ScreenConstructor.SharedCM)]
	public class ContestEnterPopup : Popup<bool>
	{
		/// <summary>
		/// Only the visibility of line3 depends on this flag; SetData still writes its text.
		/// </summary>
		private readonly bool _hideLine3;
		/// <summary>
		/// Starts at -1 so the first SetTimeToFinish always writes the text, since the computed
		/// seconds are never negative.
		/// </summary>
		private long _lastSeconds = -1;

		protected TextSceneObject _titleText;
		protected TextSceneObject _line0;
		protected TextSceneObject _line1;
		protected TextSceneObject _line2;
		protected TextSceneObject _line3;
		protected TextSceneObject _timeText;
		protected Button _playBtn;
		protected TextSceneObject _btnName;

		public ContestEnterPopup(IContentManager contentManager, bool hideLine3) : base(contentManager, "sceneContestEnter.object")
		{
			_hideLine3 = hideLine3;
		}

		protected override void OnInitialized()
		{
			base.OnInitialized();
			_line3.Visible = !_hideLine3;
			_btnName.Text = "PLAY";
			_soundManager.Subscribe(_playBtn);
			_playBtn.Clicked += () => DoClose(true);
		}

		public void SetData(string name, double jackpot, long playersCount)
		{
			_titleText.Text = name;
			_line0.Text = "Welcome to the contest!";
			_line1.Text = "$" + jackpot.ToShortenedString(3, 1, "F1") + " prize pool";
			_line2.Text = playersCount.ToCommaSeparatedString() + " players in";
			_line3.Text = "Every spin on this machine counts.";
		}

		/// <summary>
		/// The countdown text changes once a second; a negative time shows zero.
		/// </summary>
		public void SetTimeToFinish(double timeToFinish)
		{
			// The value is scaled by 0.001 and truncated. Example: 65400 and 65999 both give 65,
			// so only the first of them rewrites the text; a zero or negative time gives 0.
			var seconds = timeToFinish > 0 ? (long)(timeToFinish * 0.001) : 0;
			if (seconds != _lastSeconds)
			{
				// The unrounded value goes to ToTimeString, and a time of zero or less is shown as
				// 0.
				_timeText.Text = (timeToFinish > 0 ? timeToFinish : 0).ToTimeString();
				_lastSeconds = seconds;
			}
		}

		protected override void InitializeComponents()
		{
			_titleText = _sceneObject.FindById<TextSceneObject>("TitleText");
			_line0 = _sceneObject.FindById<TextSceneObject>("line0");
			_line1 = _sceneObject.FindById<TextSceneObject>("line1");
			_line2 = _sceneObject.FindById<TextSceneObject>("line2");
			_line3 = _sceneObject.FindById<TextSceneObject>("line3");
			_timeText = _sceneObject.FindById<TextSceneObject>("TimeText");
			_playBtn = _sceneObject.FindById<Button>("PlayBtn");
			_btnName = _playBtn.FindById<TextSceneObject>("BtnName");
			base.InitializeComponents();
		}
	}
}
