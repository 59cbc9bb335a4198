namespace Evtero.Graphics
{
	/// <summary>
	/// Effect resource entry asking for the saturation effect.
	/// </summary>
	public class SaturationEffect
	{
	}
}
