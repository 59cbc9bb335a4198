/*
 * Detects the grill-master feature: its win line is the first with LineIndex 0 and exactly one
 * icon index, and FirstOrDefault gives null when there is none. IsGrillMasterRun also stores the
 * result in the static IsWinGrill, which each call overwrites.
 */
using System.Linq;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot85
{
    internal static class KingOfGrillUtils
    {
        public static bool IsWinGrill { get; private set; }

        public static bool IsGrillMasterRun(SpinResponse response)
        {
            IsWinGrill = GetWinLineGrillMaster(response) != null;
            return IsWinGrill;
        }

        public static Line GetWinLineGrillMaster(SpinResponse response)
        {
            return response.WinLines.FirstOrDefault(line => line.LineIndex == 0 && line.IconsIndexes.Count == 1);
        }
    }
}
