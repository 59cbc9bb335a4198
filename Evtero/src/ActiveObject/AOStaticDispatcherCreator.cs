/*
 * Specializes the one-per-type dispatcher creator with object as its type argument and adds
 * nothing else.
 */
namespace Evtero.ActiveObject
{
	public class AOStaticDispatcherCreator : AOOnePerTypeDispatcherCreator<object>
	{
	}
}
