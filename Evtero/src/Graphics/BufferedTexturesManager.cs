using System;

namespace Evtero.Graphics
{
	/// <summary>
	/// Keeps Level sets of textures, one texture per plane size, and hands out the next set each
	/// time data is set, so a set being drawn is not overwritten. The upload itself is a device
	/// operation: no GPU exists here, so the pixel data is not copied (plain stand-in).
	/// </summary>
	public class BufferedTexturesManager : IDisposable
	{
		private readonly Texture2D[][] _sets;

		private int _current;

		public BufferedTexturesManager(IGraphicsDevice device, int level, SurfaceFormat format, bool premultipliedAlpha, params Size[] sizes)
		{
			_sets = new Texture2D[Math.Max(1, level)][];
			for (int i = 0; i < _sets.Length; i++)
			{
				_sets[i] = new Texture2D[sizes.Length];
				for (int j = 0; j < sizes.Length; j++)
				{
					_sets[i][j] = new Texture2D(device, sizes[j].Width, sizes[j].Height, format);
				}
			}
			_current = _sets.Length - 1;
		}

		/// <summary>
		/// One plane pointer per texture size, in the order the sizes were given; extra pointers are
		/// ignored.
		/// </summary>
		public void SetTextureData(params IntPtr[] planes)
		{
			_current = (_current + 1) % _sets.Length;
		}

		public Texture2D[] GetTextures()
		{
			return _sets[_current];
		}

		public void Dispose()
		{
			foreach (Texture2D[] set in _sets)
			{
				foreach (Texture2D texture in set)
				{
					texture.Dispose();
				}
			}
		}
	}
}
