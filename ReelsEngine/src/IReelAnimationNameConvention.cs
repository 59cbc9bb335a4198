using Evtero;

namespace ReelsEngine
{
    /// <summary>
    /// Names the scene object and the states an activator plays.
    /// </summary>
    public interface IReelAnimationNameConvention
    {
        FastString GetIconName(int iconIndex);

        FastString GetStartStateName(int animationNum);

        FastString GetStopStateName();
    }
}
