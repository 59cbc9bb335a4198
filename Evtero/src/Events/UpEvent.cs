using Evtero.Input;

namespace Evtero.Events
{
	/// <summary>
	/// Touch is where the touch began, UpTouch where it was released.
	/// </summary>
	public sealed class UpEvent : AbstractTouchEvent
	{
		public UpEvent(Touch touch, Touch upTouch) : base(touch)
		{
			UpTouch = upTouch;
		}

		public Touch UpTouch { get; private set; }
	}
}
