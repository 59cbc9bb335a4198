using Evtero.Graphics;

namespace Evtero.Video
{
    /// <summary>
    /// Frame whose chroma and alpha planes live in their own textures. The effect binder reads
    /// these four members.
    /// </summary>
    public class VideoFrameYUV: VideoFrame
    {
        /// <summary>
        /// U Plane texture.
        /// </summary>
        public Texture2D UTexture { get; set; }

        /// <summary>
        /// V Plane texture.
        /// </summary>
        public Texture2D VTexture { get; set; }

        /// <summary>
        /// A Plane texture.
        /// </summary>
        public Texture2D ATexture { get; set; }

        /// <summary>
        /// Original YUV coordinate system is in VideoFrame, so explicit
        /// translation is needed to map it to the current coordinate
        /// system. This scale makes it match.
        /// </summary>
        public Vector2D UVCoordinateScale { get; set; }
    }
}
