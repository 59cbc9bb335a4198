namespace Evtero.Internal.NativeBindings.ZLib
{
	/// <summary>
	/// zlib flush values passed to inflate.
	/// </summary>
	internal enum FlushType
	{
		NoFlush = 0
	}
}
