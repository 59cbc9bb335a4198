/*
 * Declares a named communicator that builds uniform success or error responses from data a
 * delegate supplies for a requested type.
 */
using System;
using ApiCommunication.Network;

namespace ApiCommunication.API.Infra.Communicators {
  public interface IServerCommunicator {
    string Name { get; }

    UniformResponse<T> ProcessResponse<T>(Func<Type, object> responseDataDelegate);
    UniformResponse<T> ProcessErrorResponse<T>(Func<Type, object> responseDataDelegate);
  }
}
