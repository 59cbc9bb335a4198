namespace Evtero.Zlib
{
	/// <summary>
	/// zlib windowBits values; the sign and offset pick the header format inflate expects.
	/// </summary>
	public enum WindowBits
	{
		/// <summary>
		/// Raw deflate data with no header, as stored in zip entries.
		/// </summary>
		Deflate = -15,
		/// <summary>
		/// zlib header and trailer (RFC 1950).
		/// </summary>
		ZLib = 15,
		/// <summary>
		/// gzip header and trailer (RFC 1952).
		/// </summary>
		GZip = 31
	}
}
