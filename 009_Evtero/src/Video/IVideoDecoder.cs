namespace Evtero.Video
{
	/// <summary>
	/// Decodes the frames of one clip. It is shared by reference count: each holder calls
	/// AddReference, and Release when done.
	/// </summary>
	public interface IVideoDecoder
	{
		VideoDescription Description { get; }

		VideoFrameRaw DecodeFrame(int frame);

		void AddReference();

		void Release();
	}
}
