namespace Evtero.Video
{
    /// <summary>
    /// Describes one clip. Frame size and FrameBufferSize are kept apart because the texture
    /// holding a frame may be larger than the frame itself. Nothing here checks that they agree or
    /// that FrameRate is non-zero.
    /// </summary>
    public class VideoDescription
    {
        /// <summary>
        /// The format of the video frame.
        /// </summary>
        public VideoFrameFormat FrameFormat;

        /// <summary>
        /// Width of the frame, may differ from the width of the texture cache.
        /// </summary>
        public uint FrameWidth;

        /// <summary>
        /// Height of the frame, may differ from the height of the texture cache.
        /// </summary>
        public uint FrameHeight;

        /// <summary>
        /// Total number of frames in the video.
        /// </summary>
        public uint TotalFrames;

        /// <summary>
        /// Frame rate of the video.
        /// </summary>
        public float FrameRate;
        
        /// <summary>
        /// True if the video contains alpha information.
        /// </summary>
        public bool Alpha;
        
        /// <summary>
        /// Alpha value pre-multipled if alpha is true.
        /// </summary>
        public bool PremultAlpha;

        /// <summary>
        /// The dimension of the texture that will hold the frame.
        /// </summary>
        public Size FrameBufferSize;
    }
}
