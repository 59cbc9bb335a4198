/*
 * Sequential bounding box layout mirroring a FreeType structure, with its four edges declared in
 * native field order.
 */
using System;
using System.Runtime.InteropServices;

namespace Evtero.Internal.NativeBindings.FreeType
{
	/// <summary>
	/// FreeType internal structure.
	/// </summary>
	[StructLayout (LayoutKind.Sequential)]
	internal struct BBoxRec
	{
		/// <summary>
		/// Coordinates are IntPtr, so each field's size follows the process pointer width when
		/// marshalled.
		/// </summary>
		internal IntPtr xMin;
		internal IntPtr yMin;
		internal IntPtr xMax;
		internal IntPtr yMax;
	}
}
