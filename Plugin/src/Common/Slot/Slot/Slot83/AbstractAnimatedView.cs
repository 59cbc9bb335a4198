using Evtero;

namespace Plugin.Common.Slot.Slot.Slot83
{
    /// <summary>
    /// An animated icon view. Its looping animation is the icon's own action, the one of the
    /// default (empty) name.
    /// </summary>
    internal abstract class AbstractAnimatedView
    {
        public static readonly FastString IdleAction = ReelsEngine.Constants.DEFAULT_ANIMATION_ID;
    }
}
