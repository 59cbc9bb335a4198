/*
 * Groups icon ids for the Rhino slot. Each of the wild, rhino and bonus lists contains its own
 * ORIGIN_* base id, and RhinoActionPlanBuilder.GetBoundColor maps every listed id to that base id.
 */
using System.Collections.Generic;

namespace Plugin.Common.Slot.Slot.Slot79
{
    internal class RhinoConstants
    {
        public const int ICON_OFFSET = 14;
        public const int ORIGIN_BONUS_ICON_INDEX = 1;
        public const int ORIGIN_WILD_ICON_INDEX = 2;
        public const int ORIGIN_RHINO_ICON_INDEX = 3;
        
        public static readonly List<int> RHINO_ICONS = new List<int> {3, 17};

        public static readonly List<int> BONUS_ICONS = new List<int> {1, 16};

        public static readonly List<int> WILD_ICONS = new List<int> {2, 14, 15};

        public static readonly List<int> CUSTOM_ON_FS_ICONS = new List<int> {4, 5, 6, 7};
    }
}
