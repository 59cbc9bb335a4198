/*
 * Base for events that carry the touch they came from.
 */
using Evtero.Input;

namespace Evtero.Events
{
	public abstract class AbstractTouchEvent : Event
	{
		protected AbstractTouchEvent(Touch touch)
		{
			Touch = touch;
		}

		public Touch Touch { get; private set; }
	}
}
