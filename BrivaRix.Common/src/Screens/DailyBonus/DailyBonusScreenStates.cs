/*
 * Daily bonus screen states, each tagged with a Value string. The tags of the two press states
 * differ from their member names.
 */
using Slots.Common.Helpers;

namespace BrivaRix.Common.Screens.DailyBonus
{
    public enum DailyBonusScreenStates
    {
        [Value("StartAnimation")]
        StartAnimation,
        [Value("StopAnimation")]
        StopAnimation,
        [Value("PresCollect")]
        PressCollectButton,
        [Value("PresButtonSpin")]
        PressSpinButton
    }
}
