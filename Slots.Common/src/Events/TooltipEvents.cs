/*
 * Groups seven nested tooltip message classes. Four carry settable properties with no checks; the
 * other three are memberless and are told apart by type alone. DoubleXpTooltipEvent bundles the
 * level, bonus and coin values with the double XP state, giving the time left as a TimeSpan beside
 * the IsDoubleXpOn flag.
 */
using System;

namespace Slots.Common.Events
{
    public static class TooltipEvents
    {
        public class DoubleXpTooltipEvent
        {
            public double PointsToNextLevel { get; set; }
            public int Level { get; set; }
            public long LevelUpBonus { get; set; }
            public int DailyBonus { get; set; }
            public double FreeCoins { get; set; }
            public TimeSpan DoubleXpTimeToEnd { get; set; }
            public bool IsDoubleXpOn { get; set; }
            public bool ForceUpdate { get; set; }
        }

        public class DoubleXpTooltipInitEvent
        {
            public bool IsDoubleXpActivated { get; set; }
        }

        public class MenuTooltipEvent
        {
            public bool IsInboxEnabled { get; set; }
        }

        public class DepositBoxInitialTooltipEvent
        {
            public double Coins { get; set; }
        }

        public class DisableAllTooltipsEvent
        {
        }

        public class DoubleXpOnMaxBetTooltipEvent
        {
        }

        public class TooltipDisabledEvent
        {
        }
    }
}
