/*
 * Declares one empty message type, StartFreeSpinsClose, inside SoundEvents.
 */
namespace Plugin.Common.Slot.Events
{
    public class SoundEvents
    {
        public class StartFreeSpinsClose { }
    }    
}
