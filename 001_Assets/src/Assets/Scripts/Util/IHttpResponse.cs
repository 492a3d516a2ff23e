using System.Collections.Generic;
using System.Net;

namespace BrisaTec.Util
{
	/// <summary>An HTTP response: its status code, its headers (names in lower case) and its body.</summary>
	public interface IHttpResponse
	{
		HttpStatusCode StatusCode { get; }
		Dictionary<string, IEnumerable<string>> Headers { get; }
		byte[] Content { get; }
	}
}
