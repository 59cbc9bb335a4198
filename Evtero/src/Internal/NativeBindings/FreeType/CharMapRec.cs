/*
 * Sequential FreeType character map layout: owning face pointer, encoding tag, then platform and
 * encoding identifiers.
 */
using System;
using System.Runtime.InteropServices;

namespace Evtero.Internal.NativeBindings.FreeType
{
	/// <summary>
	/// FreeType internal structure.
	/// </summary>
	[StructLayout (LayoutKind.Sequential)]
	internal struct CharMapRec
	{
		internal IntPtr face;
		internal Encoding encoding;
		internal ushort platform_id;
		internal ushort encoding_id;
	}
}
