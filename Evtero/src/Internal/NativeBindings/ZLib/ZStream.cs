using System;
using System.Runtime.InteropServices;

namespace Evtero.Internal.NativeBindings.ZLib
{
	/// <summary>
	/// Managed view of a zlib stream. zlib keeps the address of its z_stream and checks it on
	/// every call, so the native structure lives in unmanaged memory (see ZLib) and only the
	/// buffer fields are copied in and out around each call.
	/// </summary>
	[StructLayout (LayoutKind.Sequential)]
	internal struct ZStream
	{
		internal IntPtr next_in;
		internal uint avail_in;
		internal IntPtr next_out;
		internal uint avail_out;

		/// <summary>
		/// The native z_stream; zero until InflateInit succeeds and after InflateEnd.
		/// </summary>
		internal IntPtr native;
	}
}
