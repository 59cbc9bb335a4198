using System;

namespace Evtero.Video
{
	/// <summary>
	/// Decodes the frames of one clip. It is shared by reference count: each holder calls
	/// AddReference, and Release when done; Dispose frees it for all.
	/// </summary>
	public interface IVideoDecoder : IDisposable
	{
		VideoDescription Description { get; }

		VideoFrameRaw DecodeFrame(int frame);

		void AddReference();

		void Release();
	}
}
