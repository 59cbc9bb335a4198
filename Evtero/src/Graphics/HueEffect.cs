namespace Evtero.Graphics
{
	/// <summary>
	/// Effect resource entry asking for the hue effect.
	/// </summary>
	public class HueEffect
	{
	}
}
