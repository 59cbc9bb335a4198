/*
 * Holds the settings for stopping one reel: a delay, whether to add acceleration from the next
 * reel, whether to show the anticipator, and the action that disables it.
 */
using Evtero.Actions;

namespace Plugin.Common.Slot.Actions.Stop
{
    internal class ReelStopParams
    {
        public int Delay { get; private set; }

        public bool AddAccelerationFromNextReel { get; private set; }

        public bool ShowAnticipator { get; private set; }

        public AbstractIntervalAction DisableAnticipatorAction { get; private set; }

        /// <summary>
        /// This constructor leaves both flags false.
        /// </summary>
        public ReelStopParams(int delay, AbstractIntervalAction disableAction)
        {
            Delay = delay;
            DisableAnticipatorAction = disableAction;
        }

        public ReelStopParams(int delay,  bool accelerate, bool showAnticipator, AbstractIntervalAction disableAction) : this(delay, disableAction)
        {
            AddAccelerationFromNextReel = accelerate;
            ShowAnticipator = showAnticipator;
        }
    }
}
