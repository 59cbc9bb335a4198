/*
 * Builds names from numbers: icon 4 gives "icon_4", animation 2 gives "wild2", and the stop state
 * is always "default".
 */
using Evtero;

namespace ReelsEngine
{
    public class WildNameConvention : IReelAnimationNameConvention
    {
        public FastString GetIconName(int iconIndex)
        {
            return FastString.Make("icon_" + iconIndex);
        }

        public FastString GetStartStateName(int animationNum)
        {
            return FastString.Make("wild" + animationNum);
        }

        public FastString GetStopStateName()
        {
            return FastString.Make("default");
        }
    }
}
