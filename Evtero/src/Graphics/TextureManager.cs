/*
 * Hands out one shared texture per distinct description of colour, size and alpha form, making it
 * on the first request and keeping it for every later caller.
 */
using System.Collections.Generic;

namespace Evtero.Graphics
{
	/// <summary>
	/// Makes textures from descriptions, one per distinct description, and keeps them.
	/// </summary>
	public class TextureManager
	{
		private readonly IGraphicsDevice _device;

		private readonly Dictionary<string, Texture2D> _textures = new Dictionary<string, Texture2D>();

		public TextureManager(IGraphicsDevice device)
		{
			_device = device;
		}

		public Texture2D GetResource(TextureDescription description)
		{
			// Descriptions with equal ARGB, width, height and alpha form give one key and share
			// one texture, e.g. 64x32 not premultiplied ends in |64x32|False.
			string key = string.Format("{0}|{1}x{2}|{3}", description.Color.ARGB, description.Size.Width, description.Size.Height, description.PremultipliedAlpha);
			Texture2D texture;
			lock (_textures)
			{
				if (!_textures.TryGetValue(key, out texture))
				{
					texture = new Texture2D(_device, description.Size.Width, description.Size.Height, SurfaceFormat.Color);
					texture.PremultipliedAlpha = description.PremultipliedAlpha;
					_textures.Add(key, texture);
				}
			}
			return texture;
		}
	}
}
