using System;

namespace Evtero.Graphics
{
	/// <summary>
	/// A decoded image: Width x Height pixels of 8-bit RGBA, row by row from the top.
	/// </summary>
	public class Image : IDisposable
	{
		public int Width { get; private set; }

		public int Height { get; private set; }

		public byte[] Data { get; private set; }

		public Image(int width, int height, byte[] data)
		{
			Width = width;
			Height = height;
			Data = data;
		}

		/// <summary>
		/// A copy resampled to the nearest source pixel.
		/// </summary>
		public Image Resize(int width, int height)
		{
			byte[] data = new byte[width * height * 4];
			for (int y = 0; y < height; y++)
			{
				int sy = y * Height / height;
				for (int x = 0; x < width; x++)
				{
					int sx = x * Width / width;
					Buffer.BlockCopy(Data, (sy * Width + sx) * 4, data, (y * width + x) * 4, 4);
				}
			}
			return new Image(width, height, data);
		}

		public void Dispose()
		{
			Data = null;
		}
	}
}
