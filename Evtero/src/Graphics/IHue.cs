/*
 * Exposes a single adjustable hue angle for objects that support hue shifts.
 */
namespace Evtero.Graphics
{
	public interface IHue
	{
		float       HueAngle { get; set; }
	}
}
