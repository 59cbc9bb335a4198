using System;

namespace Evtero.Video
{
    /// <summary>
    /// Decoded frame held as unmanaged memory rather than a texture. Only the pointer is stored, so
    /// the buffer's lifetime is owned elsewhere.
    /// </summary>
    public class VideoFrameRaw
    {
        /// <summary>
        /// Sequence number of the frame.
        /// </summary>
        public int FrameNumber { get; set; }

        /// <summary>
        /// The buffer containing the pixel data.
        /// </summary>
        public IntPtr FrameBuffer { get; set; }
    }

    /// <summary>
    /// Adds separate U, V and alpha plane pointers beside FrameBuffer, mirroring the texture planes
    /// of VideoFrameYUV.
    /// </summary>
    public class VideoFrameYUVRaw: VideoFrameRaw
    {
        /// <summary>
        /// The U plane buffer containing the pixel data.
        /// </summary>
        public IntPtr UBuffer { get; set; }

        /// <summary>
        /// The V plane buffer containing the pixel data.
        /// </summary>
        public IntPtr VBuffer { get; set; }

        /// <summary>
        /// The A buffer containing the pixel data.
        /// </summary>
        public IntPtr ABuffer { get; set; }
    }
}
