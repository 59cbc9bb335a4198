namespace BrivaRix.Common.Stages
{
    using Slots.Common.Lobby.Model.UserInfo;

    /// <summary>
    /// Structure that stores results of execution of LevelUpSubStage
    /// </summary>
    public class LevelUpStageResult : StageResultBase
    {
        /// <summary>
        /// Indicates whether or not sharing is needed after stage is completed
        /// </summary>
        public bool IsNeedSharing { get; set; }

        /// <summary>
        /// User info
        /// </summary>
        public GetUserInfoResponse UserInfo { get; set; }
    }
}
