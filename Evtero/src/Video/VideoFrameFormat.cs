namespace Evtero.Video
{
	/// <summary>
	/// How a decoded frame is laid out.
	/// </summary>
	public enum VideoFrameFormat
	{
		YUV422
	}
}
