/*
 * Builds a GlyphMap from a glyph map provider for the stream. The provider's texture name is
 * resolved relative to this asset's name, and that texture is loaded through the content manager.
 * If there is no provider or the texture fails to load, the result is null.
 */
using Evtero.Graphics;

namespace Evtero.Content
{
	public class GlyphMapReader : IContentTypeReader<GlyphMap>
	{
		public object ReadObject (ContentReader reader, object instance)
		{
			return ReadType (reader, instance);
		}

		public GlyphMap ReadType (ContentReader reader, object instance)
		{
			GlyphMap map = null;
			IGlyphMapProvider provider = reader.ContentManager.ContentProviderFactory.GetGlyphMapProvider (reader.BaseStream);
			if (provider != null) {
				// The texture path is derived from the name of the asset being read, so the font
				// texture is looked up next to it.
				string path = reader.ContentManager.MakeAssetPath (reader.ResourceInfo.Name, provider.TextureName);

				Texture2D fontTexture = reader.ContentManager.Load<Texture2D> (path, null);
				if (fontTexture != null) {
					map = new GlyphMap (fontTexture, provider.Glyphs, provider.Kernings, provider.Base, provider.LineHeight);
				}
			}
			return map;
		}
	}
}
