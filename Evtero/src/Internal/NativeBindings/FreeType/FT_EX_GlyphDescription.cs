/*
 * Holds one glyph's integer sizes, offsets and bitmap position as settable properties, exposed
 * through IGlyphDescription.
 */
using Evtero.Graphics;

namespace Evtero.Internal.NativeBindings.FreeType
{
    /// <summary>
    /// Being a struct, assignment copies it, so setting a property on a copy leaves the original
    /// unchanged.
    /// </summary>
    internal struct FT_EX_GlyphDescription : IGlyphDescription
    {
        public int CharIndex { get; set; }

        public int GlyphOffsetX { get; set; }

        public int GlyphOffsetY { get; set; }

        public int GlyphDimensionWidth { get; set; }

        public int GlyphDimensionHeight { get; set; }

        public int GlyphSizeWidth { get; set; }

        public int GlyphSizeHeight { get; set; }

        public int OffsetInBitmapX { get; set; }

        public int OffsetInBitmapY { get; set; }
    }
}
