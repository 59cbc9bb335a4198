/*
 * Holds per-engine spin results in parallel arrays indexed by engine, sized once in the
 * constructor. Clear resets entries to null and false in place, so every component holding this
 * instance sees the reset.
 */
using System.Collections.Generic;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.MultiEngine
{
	internal class MultiEngineResponseHolder
	{
		public readonly List<List<int>>[] SubViewReels;
		public readonly List<Line>[] SubWinLines;
		public readonly bool[] IsActiveEngines;

		public MultiEngineResponseHolder(int enginesCount)
		{
			SubViewReels = new List<List<int>>[enginesCount];
			SubWinLines = new List<Line>[enginesCount];
			IsActiveEngines = new bool[enginesCount];
		}

		public void Clear()
		{
			System.Array.Clear(SubViewReels, 0, SubViewReels.Length);
			System.Array.Clear(SubWinLines, 0, SubWinLines.Length);
			System.Array.Clear(IsActiveEngines, 0, IsActiveEngines.Length);
		}
	}
}
