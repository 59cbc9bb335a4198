using Slots.Common.Config;

namespace Slots.Common.GoogleAdWords
{
    /// <summary>
    /// The conversion settings from the dynamic config, read by Initialize; each platform reports
    /// through its SDK and sets its own purchase label.
    /// </summary>
    public abstract class BaseGoogleAdWords : IGoogleAdWords
    {
        private readonly DynamicConfig _dynamicConfig;

        protected BaseGoogleAdWords(DynamicConfig dynamicConfig)
        {
            _dynamicConfig = dynamicConfig;
        }

        public string ConversionId { get; protected set; }

        public string PurchaseConversationLabel { get; protected set; }

        /// <summary>
        /// Purchases are reported only when the config turns it on and names a label for them.
        /// </summary>
        public bool IsNeedPaymentEvent
        {
            get { return _dynamicConfig.GetValueAsString("other:adwords_payment_event_enabled") == "true" && !string.IsNullOrEmpty(PurchaseConversationLabel); }
        }

        public virtual void Initialize()
        {
            ConversionId = _dynamicConfig.GetValueAsString("other:adwords_conversion_id");
        }

        public abstract void ReportInstall();

        public abstract void ReportPurchase(double cost);
    }
}
