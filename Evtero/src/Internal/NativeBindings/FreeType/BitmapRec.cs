/*
 * Sequential layout mirroring a FreeType bitmap descriptor; field order and types must match the
 * native struct for marshalling.
 */
using System;
using System.Runtime.InteropServices;

namespace Evtero.Internal.NativeBindings.FreeType
{
	/// <summary>
	/// FreeType internal structure.
	/// </summary>
	[StructLayout (LayoutKind.Sequential)]
	internal struct BitmapRec
	{
		internal int rows;
		internal int width;
		internal int pitch;
		/// <summary>
		/// Native pointer to the pixel rows, described by rows, width and pitch above.
		/// </summary>
		internal IntPtr buffer;
		internal short num_grays;
		internal Pixel_Mode pixel_mode;
		internal byte palette_mode;
		internal IntPtr palette;
	}
}
