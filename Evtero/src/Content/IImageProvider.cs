using System.IO;
using Evtero.Graphics;

namespace Evtero.Content
{
	/// <summary>
	/// Decodes image streams.
	/// </summary>
	public interface IImageProvider
	{
		Image Decode(Stream stream);

		Image Decode(Stream stream, ImageOption option);
	}
}
