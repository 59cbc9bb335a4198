/*
 * Converts the pre-lobby stage result into lobby stage parameters, combining the data its
 * preloader fetched with the new/returning user flags and the reward.
 */
namespace BrivaRix.Common.Stages
{
    using BrivaRix.Common.Stages.Lobby;
    using BrivaRix.Common.Stages.PreLobby;

    using Slots.Common.Lobby.Model;
    
    public static class ResultExtensions
    {
        /// <summary>
        /// Creates LobbyStageParams from PreLobbyStageResult
        /// </summary>
        /// <param name="result">Result of PreLobbyStage</param>
        /// <returns>LobbyStageParams</returns>
        public static LobbyStageParams ToLobbyParams(this PreLobbyStageResult result)
        {
            // The cast throws InvalidCastException if the preloader is any other type. Scroll
            // location and room are fixed to Previous and Lobby.
            var preloader = (LobbyPreloader)result.Preloader;
            return new LobbyStageParams(preloader.UserInfo, preloader.DailyBonus, preloader.UserBonusesInfo, 
                preloader.InAppMessages, result.IsNewUser, result.IsReturningUser, result.FacebookReward, 
                LobbyScrollLocation.Previous, preloader.DosRecoveryAvailable, RoomName.Lobby);
        }
    }
}
