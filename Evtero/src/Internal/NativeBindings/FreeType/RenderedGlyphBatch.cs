/*
 * Pairs a native glyph batch's bitmap fields with a managed array of glyph descriptions and
 * exposes both through IRenderedGlyphBatch, passing the buffer pointer through unchanged.
 */
using Evtero.Graphics;

namespace Evtero.Internal.NativeBindings.FreeType
{
    internal struct RenderedGlyphBatch : IRenderedGlyphBatch
    {
        internal FT_EX_GlyphDescription[] _glyphs;
        internal FT_EX_GlyphBatch _glyphBatch;

        public RenderedGlyphBatch(
            FT_EX_GlyphBatch glyphBatch, 
            FT_EX_GlyphDescription[] glyphs)
        {
            _glyphBatch = glyphBatch;
            _glyphs = glyphs;
        }

        public int Rows { get { return _glyphBatch.rows; } }
        
        public int Width { get { return _glyphBatch.width; } }

        public int Pitch { get { return _glyphBatch.pitch; } }

        public System.IntPtr Buffer { get { return _glyphBatch.buffer;} }
        
        /// <summary>
        /// Counted from the managed array, not the native batch; on a default instance the array is
        /// null, so this throws.
        /// </summary>
        public int GlyphCount { get { return _glyphs.Length; } }

        public IGlyphDescription GetGlyphDescription(int index)
        {
            // Valid indices run from 0 to GlyphCount minus one; any other index throws
            // IndexOutOfRangeException.
            return _glyphs[index];
        }
    }
}
