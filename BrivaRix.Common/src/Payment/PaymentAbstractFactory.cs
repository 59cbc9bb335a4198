/*
 * Picks the payment service and the payment page provider to use. Each getter asks the features
 * checker whether the NPS feature is on and passes that flag to the matching base holder, which
 * returns the object. The flag is read again on every call rather than cached.
 */
using BrivaRix.Common.FeaturesChecker;
using BrivaRix.Common.Payment.PaymentPageProvider;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.Lobby;
using Slots.Common.Payments;

namespace BrivaRix.Common.Payment
{
    public class PaymentAbstractFactory
    {
        private readonly BasePaymentPageProvider _basePaymentPageProvider;
        private readonly BasePaymentSystem _basePaymentSystem;
        private readonly IFeaturesChecker _featuresChecker;

        public PaymentAbstractFactory(BasePaymentPageProvider basePaymentPageProvider, BasePaymentSystem basePaymentSystem, IFeaturesChecker featuresChecker)
        {
            _basePaymentPageProvider = basePaymentPageProvider;
            _basePaymentSystem = basePaymentSystem;
            _featuresChecker = featuresChecker;
        }

        public IPaymentService GetPaymentSystem()
        {
            // The holder returns its stored instance, so repeated calls do not create new
            // services.
            return _basePaymentSystem.GetPaymentService(_featuresChecker.IsEnabled(FeatureType.NPS));
        }

        public IPaymentPageProvider GetPaymentPageSystem()
        {
            return _basePaymentPageProvider.GetPaymentPageService(_featuresChecker.IsEnabled(FeatureType.NPS));
        }
    }
}
