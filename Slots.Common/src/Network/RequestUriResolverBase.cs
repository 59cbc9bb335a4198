using ApiCommunication.Network;
using Slots.Common.Config;

namespace Slots.Common.Network
{
    /// <summary>
    /// Addresses from the dynamic config: the game server's base path ("servers:game_server_url")
    /// followed by each RPC's method path. Each store adds its payment callback.
    /// </summary>
    public abstract class RequestUriResolverBase : IUriResolver
    {
        protected readonly DynamicConfig _dynamicConfig;

        protected RequestUriResolverBase(DynamicConfig dynamicConfig)
        {
            _dynamicConfig = dynamicConfig;
        }

        public string BasePath
        {
            get { return _dynamicConfig.GetValueAsString("servers:game_server_url"); }
        }

        public string Resolve(RpcAddress rpcAddress)
        {
            return BasePath + rpcAddress.RpcMethod;
        }

        public abstract string GetPaymentCallbackUri();

        public string GetFeatureCheckerUrl(string clientVersion)
        {
            return BasePath + _dynamicConfig.GetValueAsString("servers:feature_checker_url") + "?client_version=" + clientVersion;
        }

        /// <summary>
        /// Where the event-streaming config is read from ("servers:event_streaming_config_url");
        /// null when the app ships none.
        /// </summary>
        public string GetEventStreamingUrl()
        {
            return _dynamicConfig.GetValueAsString("servers:event_streaming_config_url");
        }
    }
}
