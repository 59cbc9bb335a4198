/*
 * Holds reel layout settings, with a default of 60 FPS and per-reel easing slots sized to the reel
 * count given at construction.
 */
using System;
using Evtero;
using static Evtero.Tweeners;

namespace ReelsEngine
{
    public class DefaultReelsConfig
        : IReelsConfig
    {
        #region Properties

        /// <summary>
        /// Each array has one slot per reel, filled by SetStartEasing and SetStopEasing.
        /// </summary>
        private Func<float, float, float, float>[] startEasings;
        private Func<float, float, float, float>[] stopEasings;

        #endregion

        public DefaultReelsConfig(Vector2D slotPosition, Vector2D slotSize, Vector2D symbolSize,
            int reelCount, int lineCount)
        {
            startEasings = new Func<float, float, float, float>[reelCount];
            stopEasings = new Func<float, float, float, float>[reelCount];

            SlotPosition = slotPosition;
            SlotSize = slotSize;
            SymbolSize = symbolSize;
            ReelCount = reelCount;
            LineCount = lineCount;
            FPS = 60;
        }

        #region Implementation of IReelsConfig

        public Vector2D SlotPosition { get; set; }
        public Vector2D SlotSize { get; set; }
       
        public Vector2D SymbolSize { get; set; }
        /// <summary>
        /// The constructor does not set this, so it keeps the Vector2D default until assigned.
        /// </summary>
        public Vector2D Offset { get; set; }

        public float FPS { get; set; }

        public int ReelCount { get; set; }

        public int LineCount { get; set; }

        public void SetStartEasing(int reelIndex, Func<float, float, float, float> easing)
        {
            // Indexes at or beyond ReelCount are ignored, while a negative index throws from the
            // array.
            if (reelIndex < ReelCount)
            {
                startEasings[reelIndex] = easing;
            }
        }

        public void SetStopEasing(int reelIndex, Func<float, float, float, float> easing)
        {
            if (reelIndex < ReelCount)
            {
                stopEasings[reelIndex] = easing;
            }
        }

        public Func<float, float, float, float> GetStartEasing(int reelIndex)
        {
            // Returns Sine.EaseOut for every reel index.
            return Sine.EaseOut;
        }

        public Func<float, float, float, float> GetStopEasing(int reelIndex)
        {
            // Returns Back.EaseInOut for every reel index.
            return Back.EaseInOut;
        }
        #endregion
    }
}
