/*
 * Creates the OPS payment service from the lobby, validation, storage, purchase, event, social and
 * event-stream dependencies passed to the constructor, and GetPaymentService returns that one
 * instance, so every caller shares the same service and its state.
 */
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.Lobby;
using Slots.Common.Payments;

namespace BrivaRix.Common.Payment
{
    using Slots.Common;
    using Slots.Common.Payments;

    public class BasePaymentSystem
    {
        private IPaymentService _paymentSeviceOps;
        private IPaymentService _paymentSeviceNps;

        public BasePaymentSystem(ILobbyService lobbyService, IPurchaseValidator purchaseValidator, IPaymentStorage paymentStorage, IPurchaseService purchaseService, IEventAggregator eventAgregator, ISocialService socialService, IEventStreamWritersFactory esWritersFactory)
        {
            // Built once here; the private field is not reassigned anywhere else in the class.
            _paymentSeviceOps = new PaymentServiceOps(lobbyService, purchaseValidator, paymentStorage, purchaseService, eventAgregator, socialService, esWritersFactory);
        }

        public IPaymentService GetPaymentService(bool isNPSEnabled = false)
        {
            return _paymentSeviceOps;
        }
    }
}
