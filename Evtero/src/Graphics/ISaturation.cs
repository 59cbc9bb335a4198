/*
 * Exposes a single adjustable saturation scale for objects that support saturation changes.
 */
namespace Evtero.Graphics
{
	public interface ISaturation
	{
		float       SaturationScale { get; set; }
	}
}
