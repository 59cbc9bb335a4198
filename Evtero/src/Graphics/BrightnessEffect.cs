namespace Evtero.Graphics
{
	/// <summary>
	/// Effect resource entry asking for the brightness effect.
	/// </summary>
	public class BrightnessEffect
	{
	}
}
