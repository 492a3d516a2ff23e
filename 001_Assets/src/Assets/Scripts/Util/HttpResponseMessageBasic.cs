using System.Collections.Generic;
using System.Net;

namespace BrisaTec.Util
{
    /// <summary>A response held in memory (one read from the network, or one made from a cached file).</summary>
    public class HttpResponseMessageBasic : IHttpResponse
    {
        public HttpStatusCode StatusCode { get; private set; }
        public Dictionary<string, IEnumerable<string>> Headers { get; private set; }
        public byte[] Content { get; private set; }

        public HttpResponseMessageBasic(HttpStatusCode statusCode, Dictionary<string, IEnumerable<string>> headers, byte[] content)
        {
            StatusCode = statusCode;
            Headers = headers;
            Content = content;
        }
    }
}
