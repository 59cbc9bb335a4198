/*
 * Values for buy_action_source; PostUserBuyActionEvent sends the member name, so LobbyOffer goes
 * out as "LobbyOffer".
 */
namespace Slots.Common.Analytics.EventStreaming.Enums
{
    public enum BuyActionSource
    {
        InsufficientFundsRunOut,
        RunOrNoCoin,
        DOS_BUY_BACK,
        DosUndo,
        RegularRespinFlow,
        BottomPanel,
        LobbyOffer,
        ShopXpDoubling,
        AutoPopup
    }
}
