/*
 * Mirrors a native struct: row count, width, row pitch and an unmanaged buffer pointer, in
 * declared field order.
 */
using System;

namespace Evtero.Internal.NativeBindings.FreeType
{
	#region C Structs

	internal struct FT_EX_GlyphBatch
	{
		public int rows;
		public int width;
		public int pitch;
		public IntPtr buffer;
	}

	#endregion
}
