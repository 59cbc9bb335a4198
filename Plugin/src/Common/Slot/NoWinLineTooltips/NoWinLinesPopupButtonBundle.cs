/*
 * Drives a tooltip button whose progress bar fills on click, waits, then drains and hides. A click
 * starts a show, wait, hide sequence and listens for a touch-up anywhere, which cuts straight to
 * the hide phase. Show and hide are lazy wrappers, so each run recomputes its duration from the
 * bar's current value. A partly filled bar therefore continues from where it is instead of
 * restarting.
 */
using System;
using Evtero;
using Evtero.Actions;
using Evtero.Input;
using Evtero.SceneV2.Widgets;

namespace Plugin.Common.Slot.NoWinLineTooltips
{
	internal class NoWinLinesPopupButtonBundle : IDisposable
	{
		public NoWinLinesPopupButtonBundle(
			Game game,
			Button button,
			ProgressBar progressBar,
			IFramePulse pulse)
		{
			_game = game;
			_button = button;
			_progressBar = progressBar;

			_progressBar.Visible = false;
			_actionActivator = new ActionActivator(pulse);

			_button.Clicked += Click;
			// Max must stay nonzero, because both duration formulas divide by it.
			_progressBar.Numeric.SetValues(0, 0, 100);

			_showAction = new GCFriendlyLazyAction(ShowAction);
			_hideAction = new GCFriendlyLazyAction(HideAction);
		}

		public void Dispose()
		{
			// An action that is set is ended, not just stopped; with no action the activator is
			// only stopped.
			if (_actionActivator.Action != null)
			{
				_actionActivator.End();
			}
			else
			{
				_actionActivator.Stop();
			}
			_game.Platform.TouchPanel.Up -= TouchPanelOnUp;
			_button.Clicked -= Click;
		}

		public void Enable()
		{
			_button.IsTouchable = true;
		}

		public void Disable()
		{
			_button.IsTouchable = false;
		}

		private void Click()
		{
			// Clicks during an open sequence are ignored. A new SequenceAction is built on each
			// click, so the Done handler never piles up on one action.
			if (_isOpening)
			{
				return;
			}

			_game.Platform.TouchPanel.Up += TouchPanelOnUp;
			_isOpening = true;
			_actionActivator.Action = new SequenceAction(
				_showAction,
				new EmptyAction().WithDuration(3000f),
				_hideAction);
			_actionActivator.Action.Done += ActionOnDone;
			_actionActivator.Start();
		}

		private void ActionOnDone()
		{
			_isOpening = false;
			_game.Platform.TouchPanel.Up -= TouchPanelOnUp;
		}

		private void TouchPanelOnUp(Touch touch, Touch upTouch)
		{
			_game.Platform.TouchPanel.Up -= TouchPanelOnUp;
			_actionActivator.Action = _hideAction;
			_actionActivator.Start();
			// Clearing the flag lets a new click start showing again while the bar is still
			// draining.
			_isOpening = false;
		}

		private AbstractIntervalAction ShowAction()
		{
			// Scales by the share still to fill: a value of 40 with a max of 100 gives 500 − 200 =
			// 300 to reach max.
			var duration = PROGRESS_ANIMATION_DURATION -
						PROGRESS_ANIMATION_DURATION*_progressBar.Numeric.Value/_progressBar.Numeric.Max;
			var showPopupAction =
				new InterpolateAction<float>().WithParameters(
					duration, _progressBar.Numeric.Value, _progressBar.Numeric.Max, MathHelper.LinearInterpolation);
			showPopupAction.ValueChange += v =>
			{
				_progressBar.Numeric.Value = v;
			};
			return new SequenceAction(
				new FuncAction(() =>
				{
					_progressBar.Visible = true;
				}, true), showPopupAction);
		}

		private AbstractIntervalAction HideAction()
		{
			// Scales by the current value: a value of 40 out of 100 drains in 200.
			var duration = PROGRESS_ANIMATION_DURATION*_progressBar.Numeric.Value/_progressBar.Numeric.Max;
			var hideAction =
				new InterpolateAction<float>().WithParameters(
					duration, _progressBar.Numeric.Value, _progressBar.Numeric.Min, MathHelper.LinearInterpolation);
			hideAction.ValueChange += v =>
			{
				_progressBar.Numeric.Value = v;
			};

			return new SequenceAction(
				hideAction,
				new FuncAction(() =>
				{
					_progressBar.Visible = false;
				}, true));
		}

		private const float PROGRESS_ANIMATION_DURATION = 500;

		private readonly ProgressBar _progressBar;
		private readonly ActionActivator _actionActivator;
		private readonly Game _game;
		private readonly Button _button;

		private readonly AbstractIntervalAction _showAction;
		private readonly AbstractIntervalAction _hideAction;

		private bool _isOpening;
	}
}
