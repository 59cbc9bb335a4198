/*
 * Carries the game to open and its starting total bet into the slot stage.
 */
using Slots.Common.Lobby.Model.Games;
using Slots.Common.Navigation;

namespace BrivaRix.Common.Stages.Slot
{
	public class SlotStageParams : StageParamsBase
	{
		public GameSubType GameInfo { get; private set; }
		public long InitialTotalBet { get; private set; }

		/// <summary>
		/// initialTotalBet defaults to 0 when omitted.
		/// </summary>
		public SlotStageParams(GameSubType gameInfo, long initialTotalBet = 0L)
		{
			GameInfo = gameInfo;
			InitialTotalBet = initialTotalBet;
		}

		/// <summary>
		/// Prints only the subtype id and reads it through GameInfo, so GameInfo must not be null.
		/// </summary>
		public override string ToString()
		{
			return string.Format("GameInfo: {0}", GameInfo.gameSubTypeId);
		}
	}
}
