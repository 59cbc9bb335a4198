using System;
using System.IO;
using NVorbis;

namespace Evtero.Audio.Ogg
{
	/// <summary>
	/// Decodes Ogg Vorbis into 16-bit PCM. The stream is copied in the constructor, so the caller
	/// may dispose it at once.
	/// </summary>
	public class OggVorbisDecoder : IAudioDecoder
	{
		private readonly VorbisReader _reader;

		private float[] _samples = new float[0];

		public OggVorbisDecoder(Stream stream)
		{
			MemoryStream copy = new MemoryStream();
			stream.CopyTo(copy);
			copy.Position = 0;
			_reader = new VorbisReader(copy, true);
		}

		public PcmFormat Format
		{
			get { return new PcmFormat { Channels = _reader.Channels, Bits = 16, SampleRate = _reader.SampleRate }; }
		}

		public double Duration
		{
			get { return _reader.TotalTime.TotalSeconds; }
		}

		public long PcmLength
		{
			get { return _reader.TotalSamples * _reader.Channels * 2; }
		}

		public int Read(byte[] buffer, int offset, int length)
		{
			int count = length / 2;
			count -= count % _reader.Channels;
			if (_samples.Length < count)
			{
				_samples = new float[count];
			}
			int read = _reader.ReadSamples(_samples, 0, count);
			for (int i = 0; i < read; i++)
			{
				short sample = (short)(Math.Max(-1f, Math.Min(1f, _samples[i])) * short.MaxValue);
				buffer[offset + i * 2] = (byte)sample;
				buffer[offset + i * 2 + 1] = (byte)(sample >> 8);
			}
			return read * 2;
		}

		public bool CanSeek()
		{
			return true;
		}

		/// <summary>
		/// Moves to a byte offset of the decoded PCM; returns the new byte position.
		/// </summary>
		public long Seek(long offset)
		{
			_reader.SamplePosition = offset / (2 * _reader.Channels);
			return _reader.SamplePosition * 2 * _reader.Channels;
		}

		public void Dispose()
		{
			_reader.Dispose();
		}
	}
}
