/*
 * Decodes an Image from the reader's stream with the platform image provider, which, unlike the
 * other providers here, is requested without the stream; the result is null when there is no
 * provider.
 */
using Evtero.Graphics;

namespace Evtero.Content
{
	public class ImageReader : IContentTypeReader<Image>
	{
		public object ReadObject (ContentReader reader, object instance)
		{
			return ReadType (reader, instance);
		}

		public Image ReadType (ContentReader reader, object instance)
		{
			IImageProvider provider = reader.ContentManager.ContentProviderFactory.GetImageProvider ();
			Image image = null;
			if (provider != null) {
				image = provider.Decode (reader.BaseStream);
			}
			return image;
		}
	}
}
