/*
 * Waits for the engine's "SlotsStoped" event; Build returns the single wait action created in the
 * constructor.
 */
using Evtero.Actions;
using ReelsEngine;

namespace Plugin.Common.Slot.Actions.Stop
{
    internal class WaitForSlotStop : BaseAction
    {
        private readonly AbstractIntervalAction _action;

        internal WaitForSlotStop(ReelEngine engine)
        {
            _action = new WaitForAction(engine, "SlotsStoped");
        }

        protected override AbstractIntervalAction Build()
        {
            return _action;
        }
    }
}
