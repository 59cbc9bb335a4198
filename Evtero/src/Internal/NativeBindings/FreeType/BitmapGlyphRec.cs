/*
 * Sequential FreeType bitmap glyph layout: the base glyph record first, then the bitmap's left and
 * top offsets, then its bitmap.
 */
using System.Runtime.InteropServices;

namespace Evtero.Internal.NativeBindings.FreeType
{
	/// <summary>
	/// FreeType internal structure.
	/// </summary>
	[StructLayout (LayoutKind.Sequential)]
	internal struct BitmapGlyphRec
	{
		internal GlyphRec root;
		internal int left;
		internal int top;
		internal BitmapRec bitmap;
	}
}
