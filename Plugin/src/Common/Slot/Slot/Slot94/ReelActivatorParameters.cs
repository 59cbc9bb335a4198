/*
 * Holds the four values passed to reel animation activators, namely reel number, icon position,
 * icon index and animation number, set by the constructor and read-only outside the class.
 */
namespace Plugin.Common.Slot.Slot.Slot94
{
    public class ReelActivatorParameters : IReelActivatorParameters
    {
        public int ReelNumber { get; private set; }


        public int IconPosition { get; private set; }

        public int IconIndex { get; private set; }

        public int AnimationNumber { get; private set; }

        public ReelActivatorParameters(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            ReelNumber = reelNumber;
            IconPosition = iconPosition;
            IconIndex = iconIndex;
            AnimationNumber = animationNumber;
        }
    }
}
