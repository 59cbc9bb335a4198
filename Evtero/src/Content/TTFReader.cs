/*
 * Reads a TTFResource from the TTF provider that the content manager's factory returns for the
 * stream; the result is null when no provider is available.
 */
using Evtero.Graphics;

namespace Evtero.Content
{
	public class TTFReader : IContentTypeReader<TTFResource>
	{
		public object ReadObject (ContentReader reader, object instance)
		{
			return ReadType (reader, instance);
		}

		public TTFResource ReadType (ContentReader reader, object instance)
		{
			TTFResource resource = null;
			ITTFProvider provider = reader.ContentManager.ContentProviderFactory.GetTTFProvider (reader.BaseStream);
			if (provider != null) {
				resource = provider.GetTTFResource ();
			}
			return resource;
		}
	}
}
