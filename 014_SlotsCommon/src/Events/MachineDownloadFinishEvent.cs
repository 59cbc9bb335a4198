using System.Collections.Generic;

namespace Slots.Common.Events
{
    public class MachineDownloadFinishEvent
    {
        public MachineDownloadFinishEvent(List<int> gameIds)
        {
            GameIds = gameIds;
        }

        public List<int> GameIds { get; private set; }
    }
}
