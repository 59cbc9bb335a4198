using System;
using System.Runtime.InteropServices;

namespace Evtero.Internal.NativeBindings.ZLib
{
	/// <summary>
	/// Pins a byte array for native code until disposed and hands out addresses inside it.
	/// </summary>
	internal sealed class IntPtrArray : IDisposable
	{
		private GCHandle _handle;
		private readonly IntPtr _address;

		public IntPtrArray(byte[] array)
		{
			_handle = GCHandle.Alloc(array, GCHandleType.Pinned);
			_address = _handle.AddrOfPinnedObject();
		}

		/// <summary>
		/// Address of the element at index.
		/// </summary>
		public IntPtr this[int index]
		{
			get { return _address + index; }
		}

		public static implicit operator IntPtr(IntPtrArray array)
		{
			return array._address;
		}

		public void Dispose()
		{
			if (_handle.IsAllocated)
			{
				_handle.Free();
			}
		}
	}
}
