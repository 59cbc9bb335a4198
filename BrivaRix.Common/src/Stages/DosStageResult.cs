/*
 * Result of the DOS sub-stage, carrying the level-up info and whether to undo the last round. The
 * parameterless form leaves both at their defaults.
 */
using Slots.Common.Lobby.Model.DOS;

namespace BrivaRix.Common.Stages
{
	public class DosStageResult : StageResultWithException
	{
		public DosStageResult() : base() { }
		public DosStageResult(DosLevelUpInfo dosLevelUpInfo, bool undoLastRound = false)
		{
			UndoLastRound = undoLastRound;
			DosLevelUpInfo = dosLevelUpInfo;
		}

		public bool UndoLastRound { get; private set; }
		public DosLevelUpInfo DosLevelUpInfo { get; private set; }
	}
}
