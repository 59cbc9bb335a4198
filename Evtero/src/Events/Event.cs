namespace Evtero.Events
{
	/// <summary>
	/// Base of everything sent to listeners. A listener that handles the event accepts it, which
	/// stops further delivery.
	/// </summary>
	public class Event
	{
		public bool IsAccepted { get; private set; }

		public void Accept()
		{
			IsAccepted = true;
		}
	}
}
