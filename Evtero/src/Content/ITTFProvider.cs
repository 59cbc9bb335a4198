using Evtero.Graphics;

namespace Evtero.Content
{
	/// <summary>
	/// Reads a TrueType font.
	/// </summary>
	public interface ITTFProvider
	{
		TTFResource GetTTFResource();
	}
}
