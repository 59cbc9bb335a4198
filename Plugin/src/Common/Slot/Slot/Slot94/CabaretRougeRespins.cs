/*
 * Respin messages: Start and End switch respin mode in listeners, Skip carries nothing, and
 * Restored carries the view reels that dancers are rebuilt from.
 */
using System.Collections.Generic;

namespace Plugin.Common.Slot.Slot.Slot94
{
    class CabaretRougeRespins
    {
        public class Start
        {

        }

        public class End
        {
        }

        public class Skip
        {
            
        }

        public class Restored
        {
            public List<List<int>> ViewReels { get; private set; }

            public Restored(List<List<int>> viewReels)
            {
                ViewReels = viewReels;
            }
        }
    }
}
