/*
 * Five event kinds each pass one Touch to the shared AbstractTouchEvent base and add no members of
 * their own, so only the class tells them apart.
 */
using Evtero.Input;

namespace Evtero.Events
{
	/// <summary>
	/// Sealing these classes stops any further kinds deriving from them.
	/// </summary>
	public sealed class CancelTouchEvent : AbstractTouchEvent
	{
		public CancelTouchEvent (Touch touch) : base(touch)
		{
		}
	}

	public sealed class DoubleTouchEvent : AbstractTouchEvent
	{
		public DoubleTouchEvent (Touch touch) : base(touch)
		{
		}
	}

	public sealed class LongTouchEvent : AbstractTouchEvent
	{
		public LongTouchEvent (Touch touch) : base(touch)
		{
		}
	}

	public sealed class TapEvent : AbstractTouchEvent
	{
		public TapEvent (Touch touch) : base(touch)
		{
		}
	}

	public sealed class TouchEvent : AbstractTouchEvent
	{
		public TouchEvent (Touch touch) : base(touch)
		{
		}
	}
}
