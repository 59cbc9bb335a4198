/*
 * Result that carries the pre-lobby open mode and a relogin target, both set by the constructor
 * and still writable afterwards.
 */
using BrivaRix.Common.Stages.PreLobby;

namespace BrivaRix.Common.Stages.Lobby
{
    internal class LogoutStageResult : StageResultBase
    {
        public LogoutStageResult(PreLobbyStageParams.OpenMode preLobbyMode, ReloginTarget reloginTarget)
        {
            PreLobbyMode = preLobbyMode;
            ReloginTarget = reloginTarget;
        }

        public PreLobbyStageParams.OpenMode PreLobbyMode { get; set; }

        public ReloginTarget ReloginTarget { get; set; }
    }
}
