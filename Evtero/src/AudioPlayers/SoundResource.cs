using System;
using System.IO;
using Evtero.Audio;
using Evtero.Audio.Ogg;

namespace Evtero.AudioPlayers
{
	/// <summary>
	/// A whole sound held in memory, WAV or Ogg Vorbis; its format and length are read when it is
	/// made.
	/// </summary>
	public class SoundResource : IDisposable
	{
		private byte[] _data;

		public SoundResource(byte[] data, string name)
		{
			_data = data;
			Name = name;
			using (IAudioDecoder decoder = CreateDecoder())
			{
				Format = decoder.Format;
				Duration = decoder.Duration;
			}
		}

		public string Name { get; private set; }

		public PcmFormat Format { get; private set; }

		/// <summary>
		/// Length in seconds.
		/// </summary>
		public double Duration { get; private set; }

		/// <summary>
		/// A new decoder over the sound, told apart by its header: "OggS" is Ogg, anything else is
		/// read as WAVE.
		/// </summary>
		public IAudioDecoder CreateDecoder()
		{
			if (_data == null)
			{
				throw new ObjectDisposedException(Name);
			}
			MemoryStream stream = new MemoryStream(_data, false);
			if (_data.Length >= 4 && _data[0] == 'O' && _data[1] == 'g' && _data[2] == 'g' && _data[3] == 'S')
			{
				return new OggVorbisDecoder(stream);
			}
			return new WaveDecoder(stream);
		}

		public void Dispose()
		{
			_data = null;
		}
	}
}
