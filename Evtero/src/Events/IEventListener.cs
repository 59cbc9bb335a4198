/*
 * Receives events sent to it; Event.Accept marks one as handled.
 */
namespace Evtero.Events
{
	public interface IEventListener
	{
		void SendEvent(Event e);
	}
}
