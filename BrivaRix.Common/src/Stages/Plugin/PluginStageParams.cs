/*
 * Carries the chosen game and an optional starting total bet into the plugin stage; ToString
 * reports only the game's subtype id.
 */
using Evtero;
using Slots.Common;
using BrivaRix.Common.Stages.Lobby;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Screens.Plugin;
using XLog;

namespace BrivaRix.Common.Stages.Plugin
{
	public class PluginStageParams : StageParamsBase
	{
		public Slots.Common.Lobby.Model.Games.GameSubType GameInfo { get; private set; }
		public long InitialTotalBet{ get; private set;}

		/// <summary>
		/// initialTotalBet defaults to 0 when omitted, and both values are fixed after construction
		/// because their setters are private.
		/// </summary>
		public PluginStageParams(Slots.Common.Lobby.Model.Games.GameSubType gameInfo, long initialTotalBet = 0)
		{
			GameInfo = gameInfo;
			InitialTotalBet = initialTotalBet;
		}

		public override string ToString ()
		{
			return string.Format ("GameInfo: {0}", GameInfo.gameSubTypeId);
		}
	}
}
