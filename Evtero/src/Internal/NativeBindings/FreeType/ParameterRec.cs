/*
 * Mirrors a native record holding a tag and an untyped data pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Evtero.Internal.NativeBindings.FreeType
{
    internal struct ParameterRec
    {
        internal static int SizeInBytes
        {
            get
            {
                // Two pointer-sized fields give 16 bytes on 64-bit processes and 8 on 32-bit.
                return Marshal.SizeOf(typeof(ParameterRec));
            }
        }
        internal UIntPtr tag;
        internal IntPtr data; // void*
    }
}
