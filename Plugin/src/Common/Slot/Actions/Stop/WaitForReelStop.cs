/*
 * Waits for the engine's "ReelStoped" event for one reel id; the wait action is created once in
 * the constructor, and Build returns that same instance.
 */
using Evtero.Actions;
using ReelsEngine;

namespace Plugin.Common.Slot.Actions.Stop
{
    internal class WaitForReelStop : BaseAction
    {
        private readonly AbstractIntervalAction _action;

        internal WaitForReelStop(ReelEngine engine, int reel)
        {
            _action = new WaitForAction<int>(engine, "ReelStoped", reel);
        }

        protected override AbstractIntervalAction Build()
        {
            return _action;
        }
    }
}
