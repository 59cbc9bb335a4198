/*
 * Lays out FreeType's glyph record field by field in C order, so a native glyph pointer can be
 * read as this struct.
 */
using System;
using System.Runtime.InteropServices;

namespace Evtero.Internal.NativeBindings.FreeType
{
    /// <summary>
    /// FreeType internal structure.
    /// </summary>
    [StructLayout (LayoutKind.Sequential)]
    internal struct GlyphRec
    {
        internal IntPtr library;
        internal IntPtr clazz;
        internal int format;
        internal IntPtr advanceX;
        internal IntPtr advanceY;
    }
}
