namespace Evtero.Graphics
{
	/// <summary>
	/// The bytes of a TrueType font file, kept for the font renderer.
	/// </summary>
	public class TTFResource
	{
		public byte[] Data { get; private set; }

		public TTFResource(byte[] data)
		{
			Data = data;
		}
	}
}
