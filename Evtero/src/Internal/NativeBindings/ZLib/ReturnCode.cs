namespace Evtero.Internal.NativeBindings.ZLib
{
	/// <summary>
	/// zlib return codes (Z_OK, Z_STREAM_END ...).
	/// </summary>
	internal enum ReturnCode
	{
		Ok = 0,
		StreamEnd = 1,
		StreamError = -2
	}
}
