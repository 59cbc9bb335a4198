using ApiCommunication.Network;

namespace Slots.Common.Network
{
    /// <summary>
    /// Where the game server's services are; Resolve gives the address of one RPC.
    /// </summary>
    public interface IUriResolver : IApiUriResolver
    {
        string BasePath { get; }

        string GetPaymentCallbackUri();

        string GetFeatureCheckerUrl(string clientVersion);

        string GetEventStreamingUrl();
    }
}
