/*
 * Maps a run of field win-line numbers to one engine: start 21 with count 20 gives
 * LastInclusiveIndex 40.
 */
namespace Plugin.Common.Slot.MultiEngine
{
	internal struct WinLinesMapping
	{
		public readonly int SequentialStartingIndex;
		public readonly int WinLinesCount;
		public readonly int LastInclusiveIndex;

		public WinLinesMapping(int sequentialStartingIndex, int winLinesCount)
		{
			SequentialStartingIndex = sequentialStartingIndex;
			WinLinesCount = winLinesCount;
			LastInclusiveIndex = SequentialStartingIndex + WinLinesCount - 1;
		}
	}
}
