/*
 * Builds payment-funnel analytics events and hands them to EventStream, which drops them if its
 * service was never initialized. Each Post method fills the event's fields as strings: booleans as
 * "1" or "0", and costs as invariant-culture text. The private Post then stamps every event with
 * this writer's funnel id before sending. All events from one writer therefore share the
 * tran_funnel_id fixed at construction.
 */
using System.Globalization;
using System.Linq;
using EventStreaming;
using Slots.Common.Analytics.EventStreaming.Enums;
using Slots.Common.Analytics.EventStreaming.Events;
using Slots.Common.Analytics.EventStreaming.Payments;
using Slots.Common.DeviceInfo;
using Slots.Common.Lobby.Model.InApp;
using Slots.Common.Lobby.Model.Payments;

namespace Slots.Common.Analytics.EventStreaming
{
    public class EventStreamPaymentsWriter : IEventStreamPaymentsWriter
    {
        /// <summary>
        /// A null id is allowed; every event then goes out with tran_funnel_id left null.
        /// </summary>
        public EventStreamPaymentsWriter(ulong? tranFunnelId)
        {
            TranFunnelId = tranFunnelId;
        }

        public ulong? TranFunnelId { get; private set; }

        /// <summary>
        /// A null deviceInfo leaves platform null instead of throwing. Both enums are sent by
        /// member name.
        /// </summary>
        public void PostUserBuyActionEvent(BuyActionSource source, IDeviceInfo deviceInfo, ApplicationState applicationState = ApplicationState.Common)
        {
            Post(new UserBuyActionEvent
            {
                buy_action_source = source.ToString(),
                application_state = applicationState.ToString(),
                platform = deviceInfo != null ? deviceInfo.PlatformType.ToString() : null,
            });
        }

        /// <summary>
        /// Impression and user-action dialog events share one event class and differ by the name
        /// given to its constructor. Only impressions set is_success, and only user actions set
        /// is_accepted.
        /// </summary>
        public void PostMonetizationDialogImpressionEvent(CurrencyInfoBase currencyInfo, bool isSuccess, string dialogName = null)
        {
            Post(new MonetizationDialogEvent("monetization_dialog_impression")
            {
                dialog_name = dialogName,
                cost = Cost(currencyInfo),
                is_success = isSuccess ? "1" : "0",
            });
        }

        public void PostMonetizationDialogUserActionEvent(CurrencyInfoBase currencyInfo, bool isAccepted, string dialogName = null)
        {
            Post(new MonetizationDialogEvent("monetization_dialog_user_action")
            {
                dialog_name = dialogName,
                cost = Cost(currencyInfo),
                is_accepted = isAccepted ? "1" : "0",
            });
        }

        /// <summary>
        /// The page may be null when it failed to load.
        /// </summary>
        public void PostPaymentPageImpressionEvent(PaymentPage paymentPage, bool isNewPaymentPage, bool backgroundLoaded)
        {
            // costs lists every price on the page, comma-joined; Costs handles the null and empty
            // cases.
            Post(new PaymentPageEvent("payment_page_impression")
            {
                costs = Costs(paymentPage),
                is_new_payment_page = isNewPaymentPage ? "1" : "0",
                background_loaded = backgroundLoaded ? "1" : "0",
            });
        }

        /// <summary>
        /// selectedCost is null when the page was closed without a choice.
        /// </summary>
        public void PostPaymentPageUserActionEvent(PaymentPage paymentPage, CoinsCurrencyInfo selectedCost, bool isNewPaymentPage, bool hasPurchased)
        {
            // selected_cost goes through Cost, so a missing choice sends null instead of throwing.
            Post(new PaymentPageEvent("payment_page_user_action")
            {
                costs = Costs(paymentPage),
                selected_cost = Cost(selectedCost),
                is_new_payment_page = isNewPaymentPage ? "1" : "0",
                has_purchased = hasPurchased ? "1" : "0",
            });
        }

        /// <summary>
        /// message is dereferenced without a check, so it must not be null.
        /// </summary>
        public void PostInAppUserActionEvent(MessageItem message, UserAction userAction)
        {
            Post(new InAppUserActionEvent
            {
                message_id = message.messageId.ToString(CultureInfo.InvariantCulture),
                message_type = message.Type.ToString(),
                user_action = userAction.ToString(),
            });
        }

        private void Post(PaymentsFunnelEventBase e)
        {
            // Set here rather than in each Post method, so every event carries the writer's id;
            // the field is null when the writer has no id.
            e.tran_funnel_id = TranFunnelId.HasValue ? TranFunnelId.Value.ToString(CultureInfo.InvariantCulture) : null;
            EventStream.PostEvent(e);
        }

        private static string Cost(CurrencyInfoBase currencyInfo)
        {
            return currencyInfo != null ? currencyInfo.cost.ToString(CultureInfo.InvariantCulture) : null;
        }

        private static string Costs(PaymentPage paymentPage)
        {
            // Null when the page is null or returns no info list.
            var infos = paymentPage != null ? paymentPage.GetCurrencyInfos<CurrencyInfoBase>() : null;
            // Example: costs 1.99 and 4.99 give "1.99,4.99". An empty list gives an empty string,
            // and a null entry leaves an empty slot, as in "1.99,,4.99".
            return infos != null ? string.Join(",", infos.Select(Cost)) : null;
        }
    }
}
