namespace Evtero.Graphics
{
	/// <summary>
	/// Pixel layout of a texture: RGBA colour or one luminance channel (video planes).
	/// </summary>
	public enum SurfaceFormat
	{
		Color,
		Luminance
	}
}
