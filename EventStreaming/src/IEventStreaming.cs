/*
 * Declares event streaming: setup from a config url, cache stream and HttpClient factory;
 * variables as text or getters; event sending; and a closing notice.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace EventStreaming
{
    public interface IEventStreaming
    {
        Task Configure( string configUrl, Stream cache, Func<HttpClient> createClient );
        void SetVariable( string key, string value );
        void SetVariable( string key, Func<string> valueGetter );
        void ClearVariable( string key );
        void SendEvent( ESEventBase e );
        void NotifyAppIsClosing();
    }
}
