using System.IO;

namespace Evtero.Content
{
	/// <summary>
	/// Hands a type reader the stream of one resource and the manager loading it.
	/// </summary>
	public class ContentReader
	{
		public ContentManager ContentManager { get; private set; }

		public Stream BaseStream { get; private set; }

		public ResourceInfo ResourceInfo { get; private set; }

		public ContentReader(ContentManager contentManager, Stream baseStream, string name)
		{
			ContentManager = contentManager;
			BaseStream = baseStream;
			ResourceInfo = new ResourceInfo(name);
		}
	}
}
