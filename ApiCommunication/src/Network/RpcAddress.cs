/*
 * Immutable description of one RPC endpoint: the communicator that parses replies, the method
 * name, the request placement, the HTTP verb, an optional timeout and whether null data is
 * acceptable. Every constructor chains to the four-argument one, so the rule that GET works only
 * with QueryString placement holds for every instance. WithTimeout and WithExpectNullData return
 * new copies that keep the other settings.
 */
using System;
using ApiCommunication.API.Infra.Communicators;
using Core.Http;

namespace ApiCommunication.Network
{
    public class RpcAddress
    {
        public readonly IServerCommunicator ServerCommunicator;
        public readonly string RpcMethod;
        public readonly RequestPlacement RequestPlacement;
        public readonly HttpMethod HttpMethod;
        /// <summary>
        /// False unless created by WithTimeout; only then does the request apply Timeout.
        /// </summary>
        public readonly bool UseTimeout;
        public readonly TimeSpan Timeout;
        public readonly bool ExpectNullData;

        /// <summary>
        /// Defaults the verb to POST.
        /// </summary>
        public RpcAddress(IServerCommunicator serverCommunicator, string rpcMethod, RequestPlacement requestPlacement)
            : this(serverCommunicator, rpcMethod, requestPlacement, HttpMethod.Post)
        {

        }

        public RpcAddress(IServerCommunicator serverCommunicator, string rpcMethod, RequestPlacement requestPlacement, HttpMethod httpMethod)
        {
            ServerCommunicator = serverCommunicator;
            RpcMethod = rpcMethod;
            RequestPlacement = requestPlacement;
            HttpMethod = httpMethod;

            if (httpMethod == HttpMethod.Get && requestPlacement != RequestPlacement.QueryString)
            {
                throw new NotSupportedException("Use only QueryString request placement with GET method");
            }
        }

        RpcAddress(IServerCommunicator serverCommunicator, string rpcMethod, RequestPlacement requestPlacement, HttpMethod httpMethod, bool expectNullData)
        : this(serverCommunicator, rpcMethod, requestPlacement, httpMethod)
        {
            ExpectNullData = expectNullData;
        }

        RpcAddress(IServerCommunicator serverCommunicator, string rpcMethod, RequestPlacement requestPlacement, HttpMethod httpMethod, bool expectNullData, TimeSpan timeout)
            : this(serverCommunicator, rpcMethod, requestPlacement, httpMethod, expectNullData)
        {
            UseTimeout = true;
            Timeout = timeout;
        }

        public override string ToString()
        {
            // Formats as "method @ communicator".
            return string.Format("{1} @ {0}", ServerCommunicator, RpcMethod);
        }

        public RpcAddress WithTimeout(TimeSpan timeout)
        {
            return new RpcAddress(ServerCommunicator, RpcMethod, RequestPlacement, HttpMethod, ExpectNullData, timeout);
        }

        public RpcAddress WithExpectNullData()
        {
            // Example: address.WithTimeout(5 s).WithExpectNullData() keeps the 5 s timeout and
            // sets ExpectNullData; without a prior timeout, the copy has none.
            return UseTimeout ? new RpcAddress(ServerCommunicator, RpcMethod, RequestPlacement, HttpMethod, true, Timeout) : new RpcAddress(ServerCommunicator, RpcMethod, RequestPlacement, HttpMethod, true);
        }
    }
}
