/*
 * Gives every icon and every start animation the name "wild", and the stop state the name
 * "default", whatever the arguments.
 */
namespace Plugin.Common.Slot.Slot.Slot58
{
    using Evtero;
    using ReelsEngine;

    public class PhoenixWildNameConvention : IReelAnimationNameConvention
    {
        public FastString GetIconName(int iconIndex)
        {
            return FastString.Make("wild");
        }

        public FastString GetStartStateName(int animationNum)
        {
            return FastString.Make("wild");
        }

        public FastString GetStopStateName()
        {
            return FastString.Make("default");
        }
    }
}
