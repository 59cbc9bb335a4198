using System;

namespace Evtero.Internal.NativeBindings.FreeType
{
    /// <summary>
    /// A bitmap of rendered glyphs (Rows x Width bytes, Pitch bytes a row) and where each glyph
    /// lies in it.
    /// </summary>
    public interface IRenderedGlyphBatch
    {
        int Rows { get; }

        int Width { get; }

        int Pitch { get; }

        IntPtr Buffer { get; }

        int GlyphCount { get; }

        IGlyphDescription GetGlyphDescription(int index);
    }
}
