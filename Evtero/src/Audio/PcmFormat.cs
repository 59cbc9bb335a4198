/*
 * Plain PCM layout descriptor holding channel count, bits per sample and sample rate.
 */
namespace Evtero.Audio
{
	public struct PcmFormat
	{
		public int Channels;
		public int Bits;
		public int SampleRate;
	}
}
