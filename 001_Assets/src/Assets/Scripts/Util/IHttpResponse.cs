/*
 * Status code, headers (each name with its values) and body bytes of an HTTP response.
 */
using System.Collections.Generic;
using System.Net;

namespace BrisaTec.Util
{
    public interface IHttpResponse
    {
        HttpStatusCode StatusCode { get; }
        Dictionary<string, IEnumerable<string>> Headers { get; }
        byte[] Content { get; }
    }
}
