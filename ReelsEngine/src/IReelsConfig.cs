/*
 * Declares the reel count, line count, layout sizes and frame rate, plus an easing function for
 * starting and stopping each reel.
 */
using System;
using Evtero;

namespace ReelsEngine
{
    /// <summary>
    /// Geometry and timing of the reels.
    /// </summary>
    public interface IReelsConfig
    {
        int ReelCount { get; }

        int LineCount { get; }

        Vector2D SlotPosition { get; }

        Vector2D SlotSize { get; }

        Vector2D SymbolSize { get; }

        Vector2D Offset { get; }

        float FPS { get; }

        /// <summary>
        /// Easing is looked up by reel index, so each reel may get its own curve.
        /// </summary>
        Func<float, float, float, float> GetStartEasing(int reelIndex);

        Func<float, float, float, float> GetStopEasing(int reelIndex);
    }
}
