/*
 * Drives zlib decompression over a native z_stream kept in unmanaged memory: InflateInit allocates
 * and initialises it, each Inflate copies the buffer pointers and counts from the managed ZStream
 * in and back out, and InflateEnd releases zlib's state and the memory. The calls must come in
 * that order; Inflate and InflateEnd return StreamError when no native stream is attached.
 */
using System;
using System.Runtime.InteropServices;
using Evtero.Zlib;

namespace Evtero.Internal.NativeBindings.ZLib
{
	/// <summary>
	/// Inflate calls of the system zlib library.
	/// </summary>
	internal static unsafe class ZLib
	{
		/// <summary>
		/// A bare name; the runtime adds the platform's library prefix and suffix when loading it.
		/// </summary>
		private const string LibraryName = "z";

		/// <summary>
		/// zlib's z_stream as C lays it out; uLong is a C long, hence CULong.
		/// </summary>
		[StructLayout (LayoutKind.Sequential)]
		private struct NativeStream
		{
			internal IntPtr next_in;
			internal uint avail_in;
			internal CULong total_in;
			internal IntPtr next_out;
			internal uint avail_out;
			internal CULong total_out;
			internal IntPtr msg;
			internal IntPtr state;
			internal IntPtr zalloc;
			internal IntPtr zfree;
			internal IntPtr opaque;
			internal int data_type;
			internal CULong adler;
			internal CULong reserved;
		}

		public static ReturnCode InflateInit(ref ZStream stream, WindowBits windowBits)
		{
			// AllocHGlobal does not zero memory, so the block is cleared before zlib sees any
			// field.
			var native = (NativeStream*)Marshal.AllocHGlobal(sizeof(NativeStream));
			// Null zalloc, zfree and opaque make zlib use its own allocator.
			*native = default(NativeStream);
			// zlib's init requires next_in and avail_in to be set; the output pointers are
			// supplied on each Inflate call.
			native->next_in = stream.next_in;
			native->avail_in = stream.avail_in;

			// The version string and struct size let zlib check that this layout matches the
			// library it loads.
			var code = inflateInit2_((IntPtr)native, (int)windowBits, zlibVersion(), sizeof(NativeStream));
			// On failure the block is freed and stream.native is left untouched.
			if (code != ReturnCode.Ok)
			{
				Marshal.FreeHGlobal((IntPtr)native);
				return code;
			}

			stream.native = (IntPtr)native;
			return code;
		}

		public static ReturnCode Inflate(ref ZStream stream, FlushType flush)
		{
			if (stream.native == IntPtr.Zero)
			{
				return ReturnCode.StreamError;
			}

			// Pointers go in before the call and come back after, because zlib advances next_in
			// and next_out and lowers the counts by what it used; with 100 input bytes of which 60
			// are read, avail_in is 40 and next_in lies 60 bytes further on.
			var native = (NativeStream*)stream.native;
			native->next_in = stream.next_in;
			native->avail_in = stream.avail_in;
			native->next_out = stream.next_out;
			native->avail_out = stream.avail_out;

			var code = inflate(stream.native, (int)flush);

			stream.next_in = native->next_in;
			stream.avail_in = native->avail_in;
			stream.next_out = native->next_out;
			stream.avail_out = native->avail_out;
			return code;
		}

		/// <summary>
		/// Frees zlib's state and the native stream; a second call does nothing.
		/// </summary>
		public static ReturnCode InflateEnd(ref ZStream stream)
		{
			if (stream.native == IntPtr.Zero)
			{
				return ReturnCode.StreamError;
			}

			var code = inflateEnd(stream.native);
			// The block is freed even when inflateEnd reports an error.
			Marshal.FreeHGlobal(stream.native);
			stream.native = IntPtr.Zero;
			return code;
		}

		public static string GetErrorMessage(ReturnCode code)
		{
			// zError returns a static C string, which is copied into a managed string.
			return Marshal.PtrToStringAnsi(zError((int)code));
		}

		[DllImport (LibraryName, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr zlibVersion();

		[DllImport (LibraryName, CallingConvention = CallingConvention.Cdecl)]
		private static extern ReturnCode inflateInit2_(IntPtr stream, int windowBits, IntPtr version, int streamSize);

		[DllImport (LibraryName, CallingConvention = CallingConvention.Cdecl)]
		private static extern ReturnCode inflate(IntPtr stream, int flush);

		[DllImport (LibraryName, CallingConvention = CallingConvention.Cdecl)]
		private static extern ReturnCode inflateEnd(IntPtr stream);

		[DllImport (LibraryName, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr zError(int code);
	}
}
