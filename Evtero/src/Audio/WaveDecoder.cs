/*
 * Parses a RIFF WAVE header chunk by chunk until it finds the sample data, keeping the format from
 * the fmt chunk and the data bytes in memory; Read and Seek then walk that array by a byte
 * position.
 */
using System;
using System.IO;
using System.Text;

namespace Evtero.Audio
{
	/// <summary>
	/// Reads uncompressed PCM from a RIFF WAVE stream. The stream is copied in the constructor.
	/// </summary>
	public class WaveDecoder : IAudioDecoder
	{
		private readonly byte[] _data;

		private long _position;

		public WaveDecoder(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream, Encoding.ASCII, true);
			if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF")
			{
				throw new InvalidDataException("Not a RIFF stream");
			}
			// The RIFF size is not used; the chunk loop stops at the data chunk instead.
			reader.ReadInt32();
			if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "WAVE")
			{
				throw new InvalidDataException("Not a WAVE stream");
			}
			bool hasFormat = false;
			while (_data == null)
			{
				string id = Encoding.ASCII.GetString(reader.ReadBytes(4));
				// ReadBytes returns fewer bytes at the end of the stream, so a stream with no data
				// chunk after a fmt chunk ends here.
				if (id.Length < 4)
				{
					throw new InvalidDataException("WAVE stream without data");
				}
				int size = reader.ReadInt32();
				if (id == "fmt ")
				{
					if (reader.ReadInt16() != 1)
					{
						throw new InvalidDataException("Only PCM WAVE is read");
					}
					PcmFormat format = new PcmFormat();
					format.Channels = reader.ReadInt16();
					format.SampleRate = reader.ReadInt32();
					reader.ReadInt32();
					reader.ReadInt16();
					format.Bits = reader.ReadInt16();
					Format = format;
					hasFormat = true;
					reader.ReadBytes(size - 16 + (size & 1));
				}
				else if (id == "data" && hasFormat)
				{
					_data = reader.ReadBytes(size);
				}
				else
				{
					// Chunks are padded to an even size.
					reader.ReadBytes(size + (size & 1));
				}
			}
		}

		public PcmFormat Format { get; private set; }

		public long PcmLength
		{
			get { return _data.Length; }
		}

		public double Duration
		{
			get
			{
				// For 44100 Hz, 2 channels, 16 bits: 176400 bytes per second, so 352800 data bytes
				// give 2.0 s.
				int bytesPerSecond = Format.SampleRate * Format.Channels * Format.Bits / 8;
				return bytesPerSecond > 0 ? (double)_data.Length / bytesPerSecond : 0.0;
			}
		}

		public int Read(byte[] buffer, int offset, int length)
		{
			// Copies at most what remains after the position; at the end it returns 0.
			int count = (int)Math.Min(length, _data.Length - _position);
			Buffer.BlockCopy(_data, (int)_position, buffer, offset, count);
			_position += count;
			return count;
		}

		public bool CanSeek()
		{
			return true;
		}

		public long Seek(long offset)
		{
			_position = Math.Max(0, Math.Min(offset, _data.Length));
			return _position;
		}

		public void Dispose()
		{
		}
	}
}
