/*
 * Event data for a close request: a force-close flag, whether a share event was already sent, and
 * the start parameters.
 */
using System;
using Plugin.MiniGame;

namespace Plugin
{
    public class CloseRequestEventArgs :EventArgs
    {
        public bool IsForceClose { get; set; }
        public bool IsShareEventSended { get; private set; }

        public CloseRequestEventArgs(bool isShareEventSended)
        {
            IsShareEventSended = isShareEventSended;
        }

        public StartParams StartParams { get; set; }
    }
}
