using Evtero.Graphics;

namespace Evtero.Content
{
	/// <summary>
	/// Reads an image stream into a texture of the image's size.
	/// </summary>
	public class TextureReader : IContentTypeReader<Texture2D>
	{
		public object ReadObject(ContentReader reader, object instance)
		{
			return ReadType(reader, instance);
		}

		public Texture2D ReadType(ContentReader reader, object instance)
		{
			IImageProvider provider = reader.ContentManager.ContentProviderFactory.GetImageProvider();
			if (provider == null)
			{
				return null;
			}
			Game game = reader.ContentManager.Game;
			using (Image image = provider.Decode(reader.BaseStream))
			{
				return ReadTexture(image, game != null ? game.Platform : null);
			}
		}

		/// <summary>
		/// Null for a null image. Without a platform the texture belongs to no device.
		/// </summary>
		public static Texture2D ReadTexture(Image image, IPlatform platform)
		{
			if (image == null)
			{
				return null;
			}
			return new Texture2D(platform != null ? platform.GraphicsDevice : null, image.Width, image.Height, SurfaceFormat.Color);
		}
	}
}
