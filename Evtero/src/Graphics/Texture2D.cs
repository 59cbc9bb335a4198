using System;

namespace Evtero.Graphics
{
	/// <summary>
	/// Plain stand-in for a GPU texture: no GPU exists here, so it keeps only what callers read (its
	/// size and format) and holds no pixels.
	/// </summary>
	public class Texture2D : IDisposable
	{
		internal float _inverseWidth;

		internal float _inverseHeight;

		public int Width { get; private set; }

		public int Height { get; private set; }

		public SurfaceFormat Format { get; private set; }

		/// <summary>
		/// Whether the colours are already multiplied by alpha; picks the blend state drawers use.
		/// </summary>
		public bool PremultipliedAlpha { get; set; }

		public Size Size
		{
			get { return new Size(Width, Height); }
		}

		public Texture2D(IGraphicsDevice device, int width, int height, SurfaceFormat format)
		{
			Width = width;
			Height = height;
			Format = format;
			_inverseWidth = width > 0 ? 1f / width : 0f;
			_inverseHeight = height > 0 ? 1f / height : 0f;
		}

		/// <summary>
		/// No GPU memory is held, so there is nothing to free.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
