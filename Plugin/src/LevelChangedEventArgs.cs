/*
 * Event data for a level change, carrying level rewards and a rate status that are set only by the
 * constructor.
 */
using System;
using Slots.Common.Plugin.Model;

namespace Plugin
{
    public class LevelChangedEventArgs : EventArgs
    {
        public LevelRewards LevelRewards { get; private set; }
        public RateStatus RateStatus { get; private set; }
        /// <summary>
        /// Handled is the only member that can be set after construction.
        /// </summary>
        public bool Handled { get; set; }

        public LevelChangedEventArgs(LevelRewards levelRewards, RateStatus rateStatus)
        {
            LevelRewards = levelRewards;
            RateStatus = rateStatus;
        }
    }
}
