/*
 * Builds the Android payment callback address from dynamic config.
 */
using Slots.Common.Config;
using Slots.Common.Network;

namespace BrivaRix.Android
{
    public class AndroidUriResolver : RequestUriResolverBase
    {
        public AndroidUriResolver(DynamicConfig dynamicConfig)
            : base(dynamicConfig)
        {
        }

        public override string GetPaymentCallbackUri()
        {
            // No separator is added between the parts, so BasePath A/ and config value b give A/b.
            return BasePath + _dynamicConfig.GetValueAsString("servers:payment_callback_url_android");
        }
    }
}
