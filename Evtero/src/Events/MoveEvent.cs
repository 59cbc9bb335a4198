using Evtero.Input;

namespace Evtero.Events
{
	/// <summary>
	/// Touch is where the touch began, MoveTouch where it is now.
	/// </summary>
	public sealed class MoveEvent : AbstractTouchEvent
	{
		public MoveEvent(Touch touch, Touch moveTouch) : base(touch)
		{
			MoveTouch = moveTouch;
		}

		public Touch MoveTouch { get; private set; }
	}
}
