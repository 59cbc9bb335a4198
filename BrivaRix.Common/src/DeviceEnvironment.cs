using Evtero.Video;

namespace BrivaRix.Common
{
    /// <summary>
    /// Settings that depend on the device the game runs on.
    /// </summary>
    public class DeviceEnvironment
    {
        /// <summary>
        /// How many sets of video frame textures are kept, so a frame being drawn is not overwritten
        /// by the next one; some devices need more.
        /// </summary>
        public int TextureBufferingLevel
        {
            get { return VideoFrameSource.DefaultVideoBufferLevel; }
            set { VideoFrameSource.DefaultVideoBufferLevel = value; }
        }
    }
}
