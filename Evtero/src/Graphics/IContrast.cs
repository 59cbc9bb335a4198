/*
 * Exposes a single adjustable contrast scale for objects that support contrast changes.
 */
namespace Evtero.Graphics
{
	public interface IContrast
	{
		float       ContrastScale { get; set; }
	}
}
