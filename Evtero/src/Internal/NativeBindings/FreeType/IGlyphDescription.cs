namespace Evtero.Internal.NativeBindings.FreeType
{
    /// <summary>
    /// Where one rendered glyph lies in a glyph batch's bitmap, and its metrics.
    /// </summary>
    public interface IGlyphDescription
    {
        int CharIndex { get; }

        int GlyphOffsetX { get; }

        int GlyphOffsetY { get; }

        int GlyphDimensionWidth { get; }

        int GlyphDimensionHeight { get; }

        int GlyphSizeWidth { get; }

        int GlyphSizeHeight { get; }

        int OffsetInBitmapX { get; }

        int OffsetInBitmapY { get; }
    }
}
