/*
 * Wraps another reel config and derives a taller reel from it. The line count and slot height
 * include one extra line plus the lines hidden by the vertical offset. These two values are fixed
 * at construction, while the other properties are read from the wrapped config on each access.
 */
using System;
using Evtero;

namespace ReelsEngine
{
    public class InternalReelsConfig
        : IReelsConfig
    {
        #region Properties
        protected IReelsConfig config;

        protected Vector2D slotSize;
        protected int lineCount;

        private Vector2D offset;

        protected int additionalLines;

        #endregion
        public InternalReelsConfig(IReelsConfig config)
        {
            this.config = config;

            int hiddenLines = (int)(Math.Abs(config.Offset.Y) / config.SymbolSize.Y);
            
            // Example: slot height 250, symbol height 100 and Offset.Y -150 give 1 hidden line and
            // lineCount ceil(2.5) + 1 + 1 = 5, so the slot height becomes 100 * 4 = 400.
            lineCount = (int)Math.Ceiling(config.SlotSize.Y / config.SymbolSize.Y) + 1 + hiddenLines;
            slotSize = new Vector2D(config.SlotSize.X, config.SymbolSize.Y * (lineCount - 1));
        }

        #region Implementation of IReelsConfig

        public virtual int ReelCount
        {
            get { return config.ReelCount; }
        }

        public virtual int LineCount
        {
            get { return lineCount; }
        }

        public Vector2D SlotPosition
        {
            get { return config.SlotPosition; }
        }

        public virtual Vector2D SlotSize
        {
            get { return slotSize; }
        }

        public virtual Vector2D SymbolSize
        {
            get { return config.SymbolSize; }
        }

        public virtual Vector2D Offset
        {
            get { return config.Offset; }
        }

        public virtual int AdditionalLines
        {
            // Adds one to the field; with its default of 0 this gives 1.
            get { return additionalLines + 1; }
        }

        public virtual float FPS
        {
            get { return config.FPS; }
        }

        public virtual Func<float, float, float, float> GetStartEasing(int reelIndex)
        {
            return config.GetStartEasing(reelIndex);
        }

        public virtual Func<float, float, float, float> GetStopEasing(int reelIndex)
        {
            return config.GetStopEasing(reelIndex);
        }

        #endregion
    }
}
