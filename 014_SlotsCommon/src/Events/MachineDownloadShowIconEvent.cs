using System.Collections.Generic;

namespace Slots.Common.Events
{
    public class MachineDownloadShowIconEvent
    {
        public MachineDownloadShowIconEvent(List<int> gameIds)
        {
            GameIds = gameIds;
        }

        public List<int> GameIds { get; private set; }
    }
}
