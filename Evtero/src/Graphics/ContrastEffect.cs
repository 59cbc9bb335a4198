namespace Evtero.Graphics
{
	/// <summary>
	/// Effect resource entry asking for the contrast effect.
	/// </summary>
	public class ContrastEffect
	{
	}
}
