/*
 * Wraps a SharingBase in a message whose Sharing value is set once, in the constructor.
 */
using BrivaRix.Common.Managers.SocialSharing;

namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
    public class SocialSharingMessage
    {
        public SocialSharingMessage(SharingBase sharing)
        {
            Sharing = sharing;
        }

        public SharingBase Sharing { get; private set; }
    }
}
