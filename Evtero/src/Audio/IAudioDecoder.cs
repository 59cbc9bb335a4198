/*
 * Contract for a disposable audio decoder that reads decoded bytes into a buffer, optionally
 * seeks, and reports PCM length, format and duration.
 */
using System;

namespace Evtero.Audio
{
	public interface IAudioDecoder : IDisposable
	{
		int         Read (byte[] buffer, int offset, int length);
		bool        CanSeek ();
		long        Seek (long offset);

		long        PcmLength { get; }
		PcmFormat   Format { get; }
		double      Duration { get; }
	}
}
