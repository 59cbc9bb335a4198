/*
 * Waits for the given duration by letting BaseAction run an EmptyAction set to that duration.
 */
using Evtero.Actions;

namespace Plugin.Common.Slot.Actions
{
    public class DelayAction : BaseAction
    {
        private readonly float _duration;

        public DelayAction(float duration)
        {
            _duration = duration;
        }

        protected override AbstractIntervalAction Build()
        {
            return new EmptyAction().WithDuration(_duration);
        }
    }
}
