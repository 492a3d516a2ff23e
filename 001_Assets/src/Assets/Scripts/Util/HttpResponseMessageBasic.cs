using System.Collections.Generic;
using System.Net;

namespace BrisaTec.Util
{
	/// <summary>An HTTP response made of its parts (one read back from a cache, ...).</summary>
	public class HttpResponseMessageBasic : IHttpResponse
	{
		public HttpStatusCode StatusCode { get; }
		public Dictionary<string, IEnumerable<string>> Headers { get; }
		public byte[] Content { get; }

		public HttpResponseMessageBasic(HttpStatusCode statusCode, Dictionary<string, IEnumerable<string>> headers, byte[] content)
		{
			StatusCode = statusCode;
			Headers = headers;
			Content = content;
		}
	}
}
