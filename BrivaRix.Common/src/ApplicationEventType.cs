/*
 * Names the application's events, from login and purchases to level-up popups and lobby readiness;
 * values run 0 to 10 in order.
 */
namespace BrivaRix.Common
{
    public enum ApplicationEventType
    {
        Login,
        BoughtCoins,
        ClosePaymentPage,
        RunOutOfMoney,
        UserBoughtPersonalOffer,
        RunOutOfCoins,
        AfterLevelUpPopup,
        BeforeLevelUpPopup,
        ReturnToLobbyFromSlots,
        LobbyLoadedAndReady,
        PurchaseSuccessful
    }
}
