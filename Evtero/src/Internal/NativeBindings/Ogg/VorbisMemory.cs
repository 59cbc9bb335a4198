/*
 * Declares seek-origin values (Set is 0, so Cur is 1 and End is 2) and a cdecl close callback
 * taking a stream key.
 */
using System;
using System.Runtime.InteropServices;

namespace Evtero.Internal.NativeBindings.Ogg
{
	public enum NativeSeekMode
	{
		Set = 0,
		Cur, End
	}

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate int CloseFunctionDelegate(
		UInt32 streamKey
	);
}
