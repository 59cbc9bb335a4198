using Slots.Common.Analytics.EventStreaming.Enums;
using Slots.Common.Analytics.EventStreaming.Payments;
using Slots.Common.DeviceInfo;
using Slots.Common.Lobby.Model.InApp;
using Slots.Common.Lobby.Model.Payments;

namespace Slots.Common.Analytics.EventStreaming
{
    /// <summary>
    /// Posts the steps of one purchase funnel (what made the player buy, the dialogs and payment
    /// page shown, the player's answers) to the event stream.
    /// </summary>
    public interface IEventStreamPaymentsWriter
    {
        ulong? TranFunnelId { get; }

        void PostUserBuyActionEvent(BuyActionSource source, IDeviceInfo deviceInfo, ApplicationState applicationState = ApplicationState.Common);

        void PostMonetizationDialogImpressionEvent(CurrencyInfoBase currencyInfo, bool isSuccess, string dialogName = null);

        void PostMonetizationDialogUserActionEvent(CurrencyInfoBase currencyInfo, bool isAccepted, string dialogName = null);

        void PostPaymentPageImpressionEvent(PaymentPage paymentPage, bool isNewPaymentPage, bool backgroundLoaded);

        void PostPaymentPageUserActionEvent(PaymentPage paymentPage, CoinsCurrencyInfo selectedCost, bool isNewPaymentPage, bool hasPurchased);

        void PostInAppUserActionEvent(MessageItem message, UserAction userAction);
    }
}
