/*
 * Reads a PolylineSheet from the provider that the content manager's factory returns for the
 * stream, or gives null when no provider is available.
 */
using Evtero.Graphics;

namespace Evtero.Content
{
	public class PolylineSheetReader : IContentTypeReader<PolylineSheet>
	{
		public object ReadObject(ContentReader reader, object instance)
		{
			return ReadType(reader, instance);
		}

		public PolylineSheet ReadType(ContentReader reader, object instance)
		{
			PolylineSheet sheet = null;
			IPolylineSheetProvider provider = reader.ContentManager.ContentProviderFactory.GetPolylineSheetProvider(reader.BaseStream);
			if (provider != null) {
				sheet = provider.GetPolylineSheet();
			}
			return sheet;
		}
	}
}
