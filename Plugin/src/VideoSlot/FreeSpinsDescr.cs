/*
 * Holds a free-spin count; HasFreeSpins is true only when it exceeds zero.
 */
namespace Plugin.VideoSlot
{
    public class FreeSpinsDescr
    {
        public virtual bool HasFreeSpins()
        {
            return count > 0;
        }
        public int count;
    }

}
