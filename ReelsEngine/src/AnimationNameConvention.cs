using Evtero;

namespace ReelsEngine
{
    /// <summary>
    /// The states an animated scene object plays: "show" to start, "default" to stop.
    /// </summary>
    public class AnimationNameConvention
    {
        public FastString GetStartStateName()
        {
            return FastString.Make("show");
        }

        public FastString GetStopStateName()
        {
            return FastString.Make("default");
        }
    }
}
