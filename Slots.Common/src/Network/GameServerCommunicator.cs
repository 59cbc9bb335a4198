using System;
using ApiCommunication.API.Infra.Communicators;
using ApiCommunication.Exceptions;
using ApiCommunication.Network;

namespace Slots.Common.Network
{
    /// <summary>
    /// Reads the game server's replies (GameServerReply): code 0 is a success carrying its data,
    /// any other code an error reply.
    /// </summary>
    public class GameServerCommunicator : IServerCommunicator
    {
        public string Name
        {
            get { return "GameServer"; }
        }

        public UniformResponse<T> ProcessResponse<T>(Func<Type, object> responseDataDelegate)
        {
            var reply = Read<T>(responseDataDelegate);
            if (reply.errorCode != 0)
            {
                // Not a success; ApiRequestManager then reads it as an error reply.
                throw new InvalidResponseException("Error code " + reply.errorCode);
            }
            return new UniformResponse<T>(reply.data);
        }

        public UniformResponse<T> ProcessErrorResponse<T>(Func<Type, object> responseDataDelegate)
        {
            var reply = Read<T>(responseDataDelegate);
            return new UniformResponse<T>(reply.data, reply.errorCode);
        }

        private static GameServerReply<T> Read<T>(Func<Type, object> responseDataDelegate)
        {
            var reply = responseDataDelegate(typeof(GameServerReply<T>)) as GameServerReply<T>;
            if (reply == null)
            {
                throw new InvalidResponseException("Empty reply");
            }
            return reply;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
