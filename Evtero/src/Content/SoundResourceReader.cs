using System.IO;
using Evtero.AudioPlayers;

namespace Evtero.Content
{
	/// <summary>
	/// Reads a whole WAV or Ogg Vorbis sound into memory.
	/// </summary>
	public class SoundResourceReader : IContentTypeReader<SoundResource>
	{
		public object ReadObject(ContentReader reader, object instance)
		{
			return ReadType(reader, instance);
		}

		public SoundResource ReadType(ContentReader reader, object instance)
		{
			MemoryStream data = new MemoryStream();
			reader.BaseStream.CopyTo(data);
			return new SoundResource(data.ToArray(), reader.ResourceInfo.Name);
		}
	}
}
