/*
 * Turns an in-app message into an action. Each HandleMessage call builds a payments event writer
 * for the given funnel id and logs a user-action event for the message's action. It then opens a
 * browser or raises one of the events, so subscribers can open a payment page, another in-app
 * message, a coupon or an email-permission request. The handler shows none of these screens
 * itself; it only forwards the funnel id or the message's actionData string.
 */
using System;
using Evtero;
using Slots.Common;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Analytics.EventStreaming.Enums;
using Slots.Common.Analytics.EventStreaming.Payments;
using Slots.Common.Lobby.Model.InApp;

namespace BrivaRix.Common.Stages.Lobby.InApp
{
    public class InAppMessageHandler
    {
        private readonly IBrowser _browser;
        private readonly IEventStreamWritersFactory _esWritersFactory;

        public event Action<ulong?> OpenPaymentPage;
        public event Action<ulong?> OpenMcaPaymentPage;
        public event Action<ulong?> OpenInApp;
        public event Action<string> GiveCoupon;
        public event Action<string> GetEmailPermission;

        public InAppMessageHandler(IBrowser browser, IEventStreamWritersFactory esWritersFactory)
        {
            _browser = browser;
            _esWritersFactory = esWritersFactory;
        }

        public void HandleMessage(MessageItem message, ulong? tranFunnelId)
        {
            // A new writer per call ties every event logged below to this funnel id.
            var esPaymentsWriter = _esWritersFactory.CreatePaymentsWriter(tranFunnelId);

            // An action value with no case here logs nothing and raises nothing.
            switch (message.Action)
            {
                case MessageItem.MessageAction.OpenLink:
                    HandleOpenLink(message, esPaymentsWriter);
                    break;
                case MessageItem.MessageAction.SecondMessage:
                    esPaymentsWriter.PostInAppUserActionEvent(message, UserAction.OpenAppLink);
                    OpenInApp.SafeInvoke(tranFunnelId);
                    break;
                case MessageItem.MessageAction.OpenPaymentPage:
                    esPaymentsWriter.PostInAppUserActionEvent(message, UserAction.CoinsPaymentSelected);
                    // MCA marketing messages raise their own payment-page event; every other type
                    // raises the regular one.
                    if (message.Type == MessageItem.MessageType.MCAMarketing)
                    {
                        OpenMcaPaymentPage.SafeInvoke(tranFunnelId);
                    }
                    else
                    {
                        OpenPaymentPage.SafeInvoke(tranFunnelId);
                    }
                    break;
                case MessageItem.MessageAction.GetCoupon:
                    esPaymentsWriter.PostInAppUserActionEvent(message, UserAction.CouponReceived);
                    GiveCoupon.SafeInvoke(message.actionData);
                    break;
                case MessageItem.MessageAction.GetEmailPermission:
                    esPaymentsWriter.PostInAppUserActionEvent(message, UserAction.EmailPermissionSelected);
                    GetEmailPermission.SafeInvoke(message.actionData);
                    break;
                // Undefined messages have nothing to act on, so only the show event is recorded.
                case MessageItem.MessageAction.Undefined:
                    esPaymentsWriter.PostInAppUserActionEvent(message, UserAction.InAppShow);
                    break;
            }
        }

        /// <summary>
        /// actionData beginning with "http" is treated as a URL and opened in the browser.
        /// Otherwise the parsed ActionData decides, and only the payment-page value does anything;
        /// any other value logs no event.
        /// </summary>
        private void HandleOpenLink(MessageItem message, IEventStreamPaymentsWriter esPaymentsWriter)
        {
            if (message.actionData.StartsWith("http"))
            {
                esPaymentsWriter.PostInAppUserActionEvent(message, UserAction.OpenAppBrowser);
                _browser.BrowseUri(message.actionData);
            }
            else if (message.ActionData == MessageItem.MessageActionData.OpenPaymentPage)
            {
                esPaymentsWriter.PostInAppUserActionEvent(message, UserAction.CoinsPaymentSelected);
                // Passes the funnel id held by the writer, which was created from the caller's
                // tranFunnelId.
                OpenPaymentPage.SafeInvoke(esPaymentsWriter.TranFunnelId);
            }
        }
    }
}
