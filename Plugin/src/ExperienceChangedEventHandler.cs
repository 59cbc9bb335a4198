/*
 * Two delegate types with the identical signature, each taking a double count.
 */
namespace Plugin
{
	public delegate void ExperienceChangedEvent(double count);
	public delegate void ExperienceChangedEventHandler(double count);
}
