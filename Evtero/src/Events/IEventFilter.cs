namespace Evtero.Events
{
	/// <summary>
	/// Represent a means to filter incoming events before distributing the event to the listener.
	/// </summary>
	public interface IEventFilter
	{
		/// <summary>
		/// Filters the event. Returns whether or not to proceed with the event.
		/// </summary>
		/// <returns><c>true</c>, if event was filtered, <c>false</c> otherwise.</returns>
		/// <param name="listener">The associated event listener.</param>
		/// <param name="e">The event object.</param>
		bool FilterEvent (IEventListener listener, Event e);
	}
}
