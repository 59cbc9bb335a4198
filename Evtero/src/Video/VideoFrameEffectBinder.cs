/*
 * Chooses a conversion effect interface for a video description and feeds a frame's planes into
 * that effect. Only YUV422 descriptions map to IYUVConversion; SetupEffect then copies a YUV
 * frame's U, V and A textures and its UV coordinate scale into any effect implementing that
 * interface.
 */
using System;
using Evtero.Graphics;

namespace Evtero.Video
{
    public class VideoFrameEffectBinder: IVideoFrameEffectBinder
    {
        /// <summary>
        /// Default binder.
        /// </summary>
        public static IVideoFrameEffectBinder DefaultBinder = new VideoFrameEffectBinder();

        public Type Description2EffectType(VideoDescription description)
        {
            // Stays null for a null description or any format other than YUV422.
            Type eftype = null;

            if (description != null &&
                description.FrameFormat == VideoFrameFormat.YUV422)
            {
                eftype = typeof(IYUVConversion);
            }

            return eftype;
        }

        public void SetupEffect(Effect effect, VideoFrame frame)
        {
            VideoFrameYUV yuvframe = frame as VideoFrameYUV;
            // Any other frame or effect type leaves the effect unchanged.
            if (yuvframe != null)
            {
                IYUVConversion yuveffect = effect as IYUVConversion;
                if (yuveffect != null)
                {
                    yuveffect.U = yuvframe.UTexture;
                    yuveffect.V = yuvframe.VTexture;
                    yuveffect.A = yuvframe.ATexture;

                    yuveffect.UVTexCoordScale = yuvframe.UVCoordinateScale;
                }
            }
        }
    }
}
