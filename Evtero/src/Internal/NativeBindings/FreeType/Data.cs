/*
 * Sequential pair of a native memory pointer and its length, passed to FreeType.
 */
using System;
using System.Runtime.InteropServices;

namespace Evtero.Internal.NativeBindings.FreeType
{
	/// <summary>
	/// FreeType internal structure.
	/// </summary>
	[StructLayout (LayoutKind.Sequential)]
	internal struct Data
	{
		public IntPtr pointer;
		public int length;
	}
}
