namespace Evtero.Graphics
{
	/// <summary>
	/// Effect resource entry asking for the mask effect.
	/// </summary>
	public class MaskEffect
	{
	}
}
