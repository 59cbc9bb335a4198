/*
 * Transposes symbol grids between a row layout (one list per line) and a reel layout (one list per
 * reel). Both methods return null for null or empty input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot
{
    internal class ReelsProbe
    {
        /// <summary>
        /// Every row must hold at least reelCount entries. For example, rows [[1,2,3],[4,5,6]] with
        /// reelCount 3 give reels [[1,4],[2,5],[3,6]].
        /// </summary>
        public static List<List<int>> ToReelLine(List<List<int>> lineReel, int reelCount)
        {
            if(lineReel == null || lineReel.Count == 0)
                return null;
            List<List<int>> reelList = new List<List<int>>(reelCount);
            for (int reel = 0; reel < reelCount; reel++)
            {
                var l = lineReel.Count;
                var line = new List<int>(l);
                reelList.Add(line);
                for (int pos = 0; pos < l; pos++)
                    line.Add(lineReel[pos][reel]);
            }
            return reelList;
        }

        public static List<List<int>> ToLineReel(List<List<int>> reelLine)
        {
            if (reelLine == null || reelLine.Count == 0)
                return null;
            var res = new List<List<int>>();
            // The line count comes from the first reel, so every reel must be at least that long.
            // Applied to [[1,4],[2,5],[3,6]], this gives back [[1,2,3],[4,5,6]].
            for (int i = reelLine[0].Count, ii = 0; ii < i; ii++)
            {
                var line = new List<int>();
                for (int j = 0; j < reelLine.Count; j++)
                    line.Add(reelLine[j][ii]);
                res.Add(line);
            }
            return res;
        }
    }
}
