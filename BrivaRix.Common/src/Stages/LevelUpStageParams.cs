/*
 * Input for the level-up sub-stage: the level change arguments, the request facade used for
 * repeated calls, and optional user info. When UserInfo is null, LevelUpSubStage fetches the user
 * info and stores it back here.
 */
using Slots.Common.Lobby.Model.UserInfo;
using BrivaRix.Common.Managers.TotalRewardSocial;
using Plugin;
using Plugin.Common;

namespace BrivaRix.Common.Stages
{
    public class LevelUpStageParams : StageParamsBase
    {
        public LevelUpStageParams(
            LevelChangedEventArgs newLevelArgs,
            IRequestFacade requestFacade,
            GetUserInfoResponse userInfoResponse = null)
        {
            NewLevelArgs = newLevelArgs;
            RequestFacade = requestFacade;
            UserInfo = userInfoResponse; 
        }

        public LevelChangedEventArgs NewLevelArgs { get; set; }
        public IRequestFacade RequestFacade { get; set; }
        public GetUserInfoResponse UserInfo { get; set; }
    }
}
