/*
 * Message holding game ids; the caller's array is kept, not copied.
 */
namespace Slots.Common.Events
{
    public class MachineDownloadShowIconEvent
    {
        public MachineDownloadShowIconEvent(int[] gameIds)
        {
            GameIds = gameIds;
        }

        public int[] GameIds { get; private set; }
    }
}
