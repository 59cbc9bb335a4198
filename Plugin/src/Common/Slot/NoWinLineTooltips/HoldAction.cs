/*
 * Counts nested holds: onHold fires only on the first Hold, and onRelease fires only when releases
 * bring the count back to zero. For example, Hold, Hold, Release fires nothing on that release,
 * and a second Release then fires onRelease.
 */
using System;

namespace Plugin.Common.Slot.NoWinLineTooltips
{
	internal class HoldAction
	{
		private readonly Action _onHold;
		private readonly Action _onRelease;

		public HoldAction(Action onHold, Action onRelease, bool isHolded = false)
		{
			_onHold = onHold;
			_onRelease = onRelease;
			// Starting held sets the count to one without calling onHold.
			_counter = isHolded ? 1 : 0;
		}

		public bool IsReleased
		{
			get { return _counter == 0; }
		}

		public bool IsHolded
		{
			get { return !IsReleased; }
		}

		public void Hold()
		{
			_counter++;
			if (_counter == 1)
			{
				InvokeHold();
			}
		}

		public void Release()
		{
			_counter--;
			if (_counter < 0)
			{
				// Releases past zero clamp the count and fire nothing.
				_counter = 0;
			}
			else if (_counter == 0)
			{
				InvokeRelease();
			}
		}

		private void InvokeHold()
		{
			if (_onHold != null)
			{
				_onHold();
			}
		}

		private void InvokeRelease()
		{
			if (_onRelease != null)
			{
				_onRelease();
			}
		}

		private int _counter;
	}
}
