using System.Collections.Generic;

namespace Slots.Common.Events
{
    public class MachineDownloadHideIconEvent
    {
        public MachineDownloadHideIconEvent(List<int> gameIds)
        {
            GameIds = gameIds;
        }

        public List<int> GameIds { get; private set; }
    }
}
