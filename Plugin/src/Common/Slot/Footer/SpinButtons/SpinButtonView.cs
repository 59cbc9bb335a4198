using System;
using Evtero;
using Evtero.Events;
using Evtero.Input;
using Evtero.SceneV2.Widgets;

namespace Plugin.Common.Slot.Footer.SpinButtons
{
	/// <summary>
	/// Drives the spin button: turns its presses into Click and LongClick and posts the look of
	/// each footer state to the button's state machine.
	/// </summary>
	public class SpinButtonView : IDisposable
	{
		/// <summary>
		/// A press held this long (in touch time units, milliseconds) is a long click.
		/// </summary>
		private const long LONG_CLICK_TIME = 1000;

		protected readonly Button _button;
		protected bool _isSkip;
		private bool _isLongClick;
		private bool _isDisposed;

		public SpinButtonStateIds StateIds { get; set; }

		public event Action Click;
		public event Action LongClick;
		public event Action Disposing;

		public SpinButtonView(Button button)
			: this(button, SpinButtonStateIds.Default)
		{
		}

		public SpinButtonView(Button button, SpinButtonStateIds stateIds)
		{
			_button = button;
			StateIds = stateIds;
			_button.Up += OnButtonUp;
			_button.Clicked += OnButtonClicked;
		}

		/// <summary>
		/// Up comes before Clicked for a touch; a long press is reported here and its Clicked
		/// is then dropped. A click from a game controller has no Up and is a plain click.
		/// </summary>
		private void OnButtonUp(AbstractButton button, Touch touch, Touch upTouch)
		{
			_isLongClick = upTouch.Time - touch.Time >= LONG_CLICK_TIME;
			if (_isLongClick)
				DoLongClick();
		}

		private void OnButtonClicked()
		{
			if (_isLongClick)
			{
				_isLongClick = false;
				return;
			}
			DoClick();
		}

		protected virtual void DoClick()
		{
			var handler = Click;
			if (handler != null)
				handler();
		}

		protected virtual void DoLongClick()
		{
			var handler = LongClick;
			if (handler != null)
				handler();
		}

		public virtual void ToEnabledSpin()
		{
			SetState(StateIds.EnabledSpin, true);
		}

		public virtual void ToDisabledSpin()
		{
			SetState(StateIds.DiabledSpin, false);
		}

		public virtual void ToEnabledStop()
		{
			SetState(StateIds.EnabledStop, true);
		}

		public virtual void ToDisabledStop()
		{
			SetState(StateIds.DisabledStop, false);
		}

		/// <summary>
		/// While a skip is pending the button shows an enabled stop, and a press skips.
		/// </summary>
		public virtual void ToEnabledSkip()
		{
			_isSkip = true;
			SetState(StateIds.EnabledStop, true);
		}

		public virtual void ToDisabledSkip()
		{
			_isSkip = false;
			SetState(StateIds.DisabledStop, false);
		}

		/// <summary>
		/// A disabled button first cancels a press in progress, so that press does not finish.
		/// </summary>
		private void SetState(FastString stateId, bool isTouchable)
		{
			if (!isTouchable)
				_button.SendEvent(new CancelTouchEvent(null));
			_button.IsTouchable = isTouchable;
			_button.StateMachine.PostEvent(new ParamEvent<FastString>(stateId));
		}

		public virtual void Dispose()
		{
			if (_isDisposed)
				return;
			_isDisposed = true;

			var handler = Disposing;
			if (handler != null)
				handler();

			_button.Up -= OnButtonUp;
			_button.Clicked -= OnButtonClicked;
		}
	}
}
