/*
 * Gives fixed state names for anticipators: every animation number maps to the same start state,
 * the stop state is constant, and the icon name ignores its index.
 */
using Evtero;

namespace ReelsEngine
{
    public class AnticipatorNameConvention
        : IReelAnimationNameConvention
    {
        #region Implementation of IReelAnimationNameConvention
        public FastString GetIconName(int iconIndex)
        {
            return FastString.Make("");
        }
        public FastString GetStartStateName(int animationNum)
        {
            return FastString.Make("show");
        }
        public FastString GetStopStateName()
        {
            return FastString.Make("default");
        }
        #endregion
    }
}
