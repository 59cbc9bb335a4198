/*
 * Exposes core HTTP settings, response-time values in milliseconds and a network-check interval.
 */
using Core.Http;

namespace ApiCommunication.Http {
  public interface IClientHttpSettings {
    HttpSettings CoreHttpSettings { get; }
    long[] MinimalResponseTimesInMs { get; }
    long NetworkCheckIntervalMs { get; }
  }
}
