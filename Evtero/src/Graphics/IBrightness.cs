/*
 * Exposes a single adjustable brightness factor for objects that support brightness changes.
 */
namespace Evtero.Graphics
{
	public interface IBrightness
	{
		float       BrightnessFactor { get; set; }
	}
}
