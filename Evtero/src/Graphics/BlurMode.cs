/*
 * Selects whether a blur pass runs along the vertical or horizontal axis.
 */
namespace Evtero.Graphics
{
	public enum BlurMode
	{
		Vertical,
		Horizontal
	}
}
