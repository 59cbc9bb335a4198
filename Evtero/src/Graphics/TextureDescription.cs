namespace Evtero.Graphics
{
	/// <summary>
	/// A texture of one colour, made on demand: its colour, size and alpha form.
	/// </summary>
	public class TextureDescription
	{
		public Color Color { get; set; }

		public Size Size { get; set; }

		public bool PremultipliedAlpha { get; set; }
	}
}
