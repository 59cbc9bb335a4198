/*
 * Message carrying game ids; the array is stored as given, not copied.
 */
namespace Slots.Common.Events
{
    public class MachineDownloadFinishEvent
    {
        public MachineDownloadFinishEvent(int[] gameIds)
        {
            GameIds = gameIds;
        }

        public int[] GameIds { get; private set; }
    }
}
