using System.Collections.Generic;

namespace Core.Http
{
    /// <summary>
    /// One request for HttpService: method, address, data and where the data goes.
    /// </summary>
    public class HttpRequest
    {
        public HttpRequest(HttpMethod method, string uri, object data, RequestPlacement placement, IDictionary<string, string> headers)
        {
            Method = method;
            Uri = uri;
            Data = data;
            Placement = placement;
            Headers = headers;
        }

        public HttpMethod Method { get; private set; }

        public string Uri { get; private set; }

        /// <summary>
        /// Sent as JSON in the body, or as name=value pairs of its members in the query string.
        /// </summary>
        public object Data { get; private set; }

        public RequestPlacement Placement { get; private set; }

        /// <summary>
        /// Extra request headers; may be null.
        /// </summary>
        public IDictionary<string, string> Headers { get; private set; }
    }
}
