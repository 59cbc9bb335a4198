/*
 * Message whose single flag, IsDosAvailable, is fixed when it is constructed.
 */
namespace Slots.Common.Events
{
    public class DosAvailabilityEvent
    {
        public DosAvailabilityEvent(bool isDosAvailable)
        {
            IsDosAvailable = isDosAvailable;
        }

        public bool IsDosAvailable { get; private set; }
    }
}
