/*
 * Adds YUV plane sizes and the UV texture-coordinate scale to a video description.
 */
namespace Evtero.Video
{
	public class VideoDescriptionYUV : VideoDescription
	{
		public Size UBufferSize;

		public Size VBufferSize;

		public Size ABufferSize;

		public Vector2D UVTexCoordScale;
	}
}
