/*
 * Event data for a mini game: start parameters fixed at construction and a settable
 * IsNeedReplayBonus flag.
 */
using System;
using Plugin.MiniGame;

namespace Plugin
{
    public class MiniGameEventArgs : EventArgs
    {
        public StartParams StartParams { get; private set; }
        public bool IsNeedReplayBonus { get; set; }

        public MiniGameEventArgs(StartParams startParams)
        {
            StartParams = startParams;
        }
    }
}
