using System;
using System.Collections.Generic;

namespace BrisaTec.Util
{
	/// <summary>Sends HTTP requests; the callback gets the response (of any status code) or the error that kept it from coming.</summary>
	public interface IHttpAccess
	{
		void Request(string method, string url, Dictionary<string, IEnumerable<string>> headers, byte[] body, Action<XResult<IHttpResponse>> callback);
	}
}
