/*
 * Abstract base for the results that lobby stages return when they complete.
 */
namespace BrivaRix.Common.Stages.Lobby
{
    public abstract class LobbyStageResult : StageResultBase
    {
        protected LobbyStageResult() { }
    }
}
