/*
 * Result that asks to start a plugin game, naming its game subtype and an initial total bet that
 * defaults to 0.
 */
using Slots.Common.Lobby.Model.Games;

namespace BrivaRix.Common.Stages.Lobby
{
    internal class StartPluginStageResult : StageResultBase
    {
        public GameSubType GameInfo { get; private set; }
        public long InitialTotalBet { get; private set; }

        public StartPluginStageResult(GameSubType gameInfo, long initialTotalBet = 0)
        {
            GameInfo = gameInfo;
            InitialTotalBet = initialTotalBet;
        }
    }
}
