/*
 * Message wrapping one SpinGameResponse, given to the constructor and read-only from outside the
 * class.
 */
using Slots.Common.Plugin.Model;

namespace Slots.Common.Events
{
    public class SpinResponseEvent
    {
        public SpinResponseEvent(SpinGameResponse spinGameResponse)
        {
            SpinGameResponse = spinGameResponse;
        }

        public SpinGameResponse SpinGameResponse { get; private set; }
    }
}
