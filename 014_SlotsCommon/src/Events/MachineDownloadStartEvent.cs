using System.Collections.Generic;

namespace Slots.Common.Events
{
    public class MachineDownloadStartEvent
    {
        public MachineDownloadStartEvent(List<int> gameIds)
        {
            GameIds = gameIds;
        }

        public List<int> GameIds { get; private set; }
    }
}
