/*
 * Message holding a game id array, kept by reference as passed.
 */
namespace Slots.Common.Events
{
    public class MachineDownloadHideIconEvent
    {
        public MachineDownloadHideIconEvent(int[] gameIds)
        {
            GameIds = gameIds;
        }

        public int[] GameIds { get; private set; }
    }
}
