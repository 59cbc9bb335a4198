/*
 * Input for the DOS sub-stage: round counters, the original win amount, history entries, the
 * recovery flag and a token string. DosSubStage reads IsRecovery to pick its starting state and
 * increments CurrentRound.
 */
using System.Collections.Generic;

namespace BrivaRix.Common.Stages
{
	public class DosStageParams : StageParamsBase
	{
		public double OriginalWinAmount { get; set; }
		public int CurrentRound { get; set; }
		public int MaxRoundsAmount { get; set; }
		public List<string> History { get; set; }
		public bool IsRecovery { get; set; }
		public string DosToken { get; set; }

		public DosStageParams(int currentRound, int maxRoundsAmount, double originalWinAmount, List<string> history, bool isRecovery, string dosToken)
		{
			CurrentRound = currentRound;
			MaxRoundsAmount = maxRoundsAmount;
			OriginalWinAmount = originalWinAmount;
			History = history;
			IsRecovery = isRecovery;
			DosToken = dosToken;
		}
	}
}
