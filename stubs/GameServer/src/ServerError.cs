// Game server stand-in (see Server): a refused request and the error code its reply carries.
using System;

namespace GameServer
{
    /// <summary>
    /// A request the server refuses; the reply carries Code as its errorCode.
    /// </summary>
    public class ServerError : Exception
    {
        // The codes the app's RequestManager reads (Slots.Common.Network.RpcAddresses).
        public const long SessionExpired = -1100;
        public const long SessionTaken = -1101;
        public const long Maintenance = -1200;
        public const long AccountRestored = -1300;
        // Any other code reaches the app as its ApiRequestException.
        public const long UnknownRequest = -1;
        public const long BadRequest = -2;
        public const long NotEnoughCoins = -3;

        public readonly long Code;

        public ServerError(long code, string message) : base(message)
        {
            Code = code;
        }
    }
}
