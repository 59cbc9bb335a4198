using System.IO;
using System.Threading.Tasks;

namespace ApiCommunication.Network {
  /* Provides interface for any HttpClient */
  public interface IHttpRequestProcessor {
    Task<Stream> ExecutePost(byte[] data, string uri);
    /// <summary>
    /// Returns whether the processor could be marked busy.
    /// </summary>
    bool TrySetBusy();
  }
}
