/*
 * Message holding the started games' ids, stored as the given array.
 */
namespace Slots.Common.Events
{
    public class MachineDownloadStartEvent
    {
        public MachineDownloadStartEvent(int[] gameIds)
        {
            GameIds = gameIds;
        }

        public int[] GameIds { get; private set; }
    }
}
