/*
 * Builds sprite frame sheets in two ways. ReadType combines a provider's frame list with a texture
 * found relative to the asset name. The static ReadTexture decodes a bare image stream into a
 * texture and wraps it with SpriteFrameSheet.Create. In both paths a missing provider or texture
 * yields null.
 */
using Evtero.Graphics;
using System.IO;

namespace Evtero.Content
{
	public class SpriteFrameSheetReader : IContentTypeReader<SpriteFrameSheet>
	{
		public object ReadObject (ContentReader reader, object instance)
		{
			return ReadType (reader, instance);
		}

		public SpriteFrameSheet ReadType (ContentReader reader, object instance)
		{
			SpriteFrameSheet sheet = null;

			ISpriteFramesProvider provider = reader.ContentManager.ContentProviderFactory.GetSpriteFramesProvider (reader.BaseStream);
			if (provider != null) {
				// Frames are read before the texture is loaded, but they are discarded if the
				// texture cannot be loaded.
				SpriteFrame[] frames = provider.GetSpriteFrames ();

				string path = reader.ContentManager.MakeAssetPath (reader.ResourceInfo.Name, provider.TextureName);

				Texture2D texture = reader.ContentManager.Load<Texture2D> (path, null);
				if (texture != null) {
					sheet = new SpriteFrameSheet (texture, frames);
				}
			}

			return sheet;
		}

		public static SpriteFrameSheet ReadTexture(Stream stream, IContentProvidersFactory factory, IPlatform platform)
		{
			SpriteFrameSheet sheet = null;
			IImageProvider provider = factory.GetImageProvider ();
			if (provider != null) {
				// The decoded image is only needed to build the texture, so the using block
				// disposes it once ReadTexture has finished.
				using (Image image = provider.Decode (stream)) {
					Texture2D texture = TextureReader.ReadTexture (image, platform);
					if (texture != null) {
						sheet = SpriteFrameSheet.Create (texture);
					}
				}
			}
			return sheet;
		}
	}
}
