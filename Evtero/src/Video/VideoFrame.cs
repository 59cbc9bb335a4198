using Evtero.Graphics;

namespace Evtero.Video
{
    /// <summary>
    /// Base for decoded frames. FrameTexture carries the presented image; subclasses add extra
    /// planes.
    /// </summary>
    public abstract class VideoFrame
    {
        /// <summary>
        /// Sequence number of the frame.
        /// </summary>
        public int FrameNumber { get; set; }

        /// <summary>
        /// Final RGB for presentation.
        /// </summary>
        public Texture2D FrameTexture { get; set; }
    }
}
