/*
 * Holds dragon feature state in one lazily created shared instance and maps free spin mode ids to
 * dragon modes and static dragon state names. DragonMode is set from a spin result's wild ids, and
 * IsStartFreeDragon is a flag that any holder of the instance can set and clear.
 */
using Slots.Common.Plugin.Model;
using System.Collections.Generic;

namespace Plugin.Common.Slot.Slot.Slot81
{
    internal class DragonChaseUtils
    {
        private static DragonChaseUtils _instance;

        private DragonChaseUtils() { }

        public static DragonChaseUtils Create()
        {
            // Every Create call returns the same instance, so DragonMode and IsStartFreeDragon are
            // shared by all callers.
            return _instance ?? (_instance = new DragonChaseUtils());
        }

        public DragonsFreeSpinsMode DragonMode { get; private set; }

        public bool IsStartFreeDragon { get; set; }

        public DragonsFreeSpinsMode GetFreeSpinsMode(int freeSpinsId, int count)
        {
            // No free spins or a non-positive id gives None; id 1 gives One, and 2 or more gives
            // Double.
            if (count == 0 || freeSpinsId <= 0)
            {
                return DragonsFreeSpinsMode.None;
            }
            return GetDraginsMode(freeSpinsId);
        }

        private DragonsFreeSpinsMode GetDraginsMode(int freeSpinsId)
        {
            if (freeSpinsId <= 1)
            {
                return DragonsFreeSpinsMode.One;
            }
            return DragonsFreeSpinsMode.Double;
        }

        public void CheckForWilds(SpinResult spinResult)
        {
            // Any non-empty wild id list turns dragon mode on: mode id 2 means Double and every
            // other id means One. A null result, info or list gives None.
            if (spinResult?.wildIconInfo != null && spinResult.wildIconInfo.wildIds != null && spinResult.wildIconInfo.wildIds.Count > 0)
            {
                DragonMode = spinResult.freeSpinModeId == 2 ? DragonsFreeSpinsMode.Double : DragonsFreeSpinsMode.One;
            }
            else
            {
                DragonMode = DragonsFreeSpinsMode.None;
            }
        }

        public string GetDragonStateName(int freeSpinsMode)
        {
            switch (freeSpinsMode)
            {
                case 1:
                    return "blue";
                case 2:
                    return "double";
                default:
                    return "gold";
            }
        }
    }
}
