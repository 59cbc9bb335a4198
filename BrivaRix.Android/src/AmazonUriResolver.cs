/*
 * Builds the payment callback URI by appending a store-specific dynamic-config path to the base
 * path that the resolver base class supplies.
 */
using Slots.Common.Network;
using Slots.Common.Config;

namespace BrivaRix.Android
{
	public class AmazonUriResolver : RequestUriResolverBase
	{
		public AmazonUriResolver(DynamicConfig dynamicConfig)
            : base(dynamicConfig)
		{
		}

		public override string GetPaymentCallbackUri()
		{
			return BasePath + _dynamicConfig.GetValueAsString("servers:payment_callback_url_amazon");
		}
	}
}
