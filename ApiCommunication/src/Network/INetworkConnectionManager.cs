/*
 * Exposes the current connection type, a Changed event carrying the new connection, and an
 * on-demand check.
 */
using System;
using Core.Network;

namespace ApiCommunication.Network {
  public interface INetworkConnectionManager {
    event Action<NetworkConnection> Changed;
    NetworkConnection ConnectionType { get; }
    void CheckConnection();
  }
}
