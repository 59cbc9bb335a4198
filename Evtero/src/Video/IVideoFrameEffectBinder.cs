using System;
using Evtero.Graphics;

namespace Evtero.Video
{
	/// <summary>
	/// Picks the effect that can draw frames of a description, and hands each frame to it.
	/// </summary>
	public interface IVideoFrameEffectBinder
	{
		Type Description2EffectType(VideoDescription description);

		void SetupEffect(Effect effect, VideoFrame frame);
	}
}
