/*
 * Names the source of each blocking action, one member per calling site, grouped by the stage,
 * controller or feature that raises it. Only None has an explicit value. Every other member counts
 * up from one in declared order.
 */
namespace BrivaRix.Common.Stages.Lobby
{
    public enum BlockingActionCommandType
    {
        /// <summary>
        /// None is zero, so a field of this type that was never assigned reads as None.
        /// </summary>
        None = 0,

        /// <summary>
        /// Values are implicit, so inserting or reordering a member renumbers every member below
        /// it. For example, Stage_OnUnload_ClearActions is 1, LobbyStage_OnRun_WelcomeFlow is 9 and
        /// Jackpot_RunMinigame is 43.
        /// </summary>
        Stage_OnUnload_ClearActions,
        Force_ClearActions,
        ContestsControllerBase_OnContestFinished,
        PluginContestsController_ShowWelcomePopup,
        LobbyContestsController_UpdateContests,
        LobbyStage_BottomPanelOnGiftsClick,
        LobbyStage_CollectMGAPEvent,
        LobbyStage_PlaySuperBonus,

        /// <summary>
        /// The OnRun members run from 9 (WelcomeFlow) to 21 (ShowPurchaseRestoredPopup).
        /// </summary>
        LobbyStage_OnRun_WelcomeFlow,
        LobbyStage_OnRun_PaymentService,
        LobbyStage_OnRun_DailyBonus,
        LobbyStage_OnRun_DosRecovery,
        LobbyStage_OnRun_SuperBonus,
        LobbyStage_OnRun_MGAP,
        LobbyStage_OnRun_InApp,
        LobbyStage_OnRun_ShowWelcomeContestsPopup,
        LobbyStage_OnRun_SocialNetworkReward,
        LobbyStage_OnRun_InitializePersonalOffers,
        LobbyStage_OnRun_ApplicationEventsAggregator,
        LobbyStage_OnRun_CheckForRunMysteryGift,
        LobbyStage_OnRun_ShowPurchaseRestoredPopup,

        LobbyStage_OpenFriendsClick,
        TopPanelControllerBase_TopPanelOnOptionsClick,
        TopPanelControllerBase_TopPanelOnAboutClick,
        TopPanelControllerBase_BuyCoins,
        TopPanelControllerBase_BuyDoubleXp,
        TopPanelControllerBase_Update_GameTime,
        TopPanelControllerBase_Handle_PurchaseRestoredEvent,
        TopPanelControllerBase_ShowPersonalOfferWrapper,

        BasePluginStage_OnLevelChanged,
        GameStageBase_ShowItsOnTheWay,
        GameStageBase_ShowNoInternetConnection,

        PluginStage_OnRun_MGAP,
        PluginStage_CollectMGAPEvent,
        PluginStage_Handle_StartDOSEvent,

        SlotStage_OnRun_MGAP,
        SlotStage_CollectMGAPEvent,
        SlotStage_Handle_StartDOSEvent,

        /// <summary>
        /// The deposit box and jackpot members are the last ones, 39 to 43, so appending after them
        /// leaves earlier numbers unchanged.
        /// </summary>
        DepositBox_OpenScreen,
        DepositBox_Widget,
        DepositBox_OpenVideo,
        DepositBox_OnTheWay,
        Jackpot_RunMinigame,
    }
}
