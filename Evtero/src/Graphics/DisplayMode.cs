namespace Evtero.Graphics
{
	/// <summary>
	/// A display's size in pixels and the stencil bits asked of it.
	/// </summary>
	public struct DisplayMode
	{
		public int Width;

		public int Height;

		public int Stencil;

		public Size Size
		{
			get { return new Size(Width, Height); }
		}
	}
}
