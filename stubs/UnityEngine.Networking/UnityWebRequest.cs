// Stand-in for Unity's UnityEngine.Networking: UnityWebRequest doing real HTTP through System.Net.Http, with its upload and download handlers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	/// <summary>
	/// Requests go out through one shared HttpClient: SendWebRequest starts Send, which puts the
	/// upload body and headers into an HttpRequestMessage, then stores status, headers, body and
	/// error.
	/// </summary>
	public class UploadHandler : IDisposable
	{
		internal byte[] payload;

		public string contentType { get; set; }
		public byte[] data { get { return payload; } }
		public void Dispose() { }
	}

	public sealed class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data)
		{
			payload = data;
		}
	}

	public class DownloadHandler : IDisposable
	{
		internal byte[] received;

		public bool isDone { get; internal set; }
		public byte[] data { get { return received; } }
		public string text { get { return received == null ? null : Encoding.UTF8.GetString(received); } }
		internal virtual void Receive(byte[] body) { received = body; }
		public void Dispose() { }
	}

	public sealed class DownloadHandlerBuffer : DownloadHandler
	{
	}

	// The body is kept; the picture itself is not decoded (a blank texture stands for it).
	public sealed class DownloadHandlerTexture : DownloadHandler
	{
		public Texture2D texture { get; private set; }

		internal override void Receive(byte[] body)
		{
			base.Receive(body);
			texture = new Texture2D(2, 2);
		}
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; internal set; }
	}

	public static class UnityWebRequestTexture
	{
		public static UnityWebRequest GetTexture(string uri)
		{
			return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET) { downloadHandler = new DownloadHandlerTexture() };
		}
	}

	public class UnityWebRequest : IDisposable
	{
		public const string kHttpVerbGET = "GET";
		public const string kHttpVerbHEAD = "HEAD";
		public const string kHttpVerbPOST = "POST";

		private static readonly HttpClient client = new HttpClient();
		private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
		private Dictionary<string, string> responseHeaders;
		private System.Threading.CancellationTokenSource cancel;
		private UnityWebRequestAsyncOperation operation;

		public UnityWebRequest(string url) : this(url, kHttpVerbGET)
		{
		}

		public UnityWebRequest(string url, string method)
		{
			this.url = url;
			this.method = method;
		}

		public string url { get; set; }
		public string method { get; set; }
		public UploadHandler uploadHandler { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		public bool chunkedTransfer { get; set; }
		public long responseCode { get; private set; }
		public string error { get; private set; }
		public bool isNetworkError { get; private set; }
		public bool isHttpError { get { return responseCode >= 400; } }
		public bool isDone { get { return operation != null && operation.isDone; } }

		public static UnityWebRequest Get(string uri)
		{
			return new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandlerBuffer() };
		}

		public static UnityWebRequest Head(string uri)
		{
			return new UnityWebRequest(uri, kHttpVerbHEAD);
		}

		public void SetRequestHeader(string name, string value)
		{
			requestHeaders[name] = value;
		}

		public string GetResponseHeader(string name)
		{
			string value;
			return responseHeaders != null && responseHeaders.TryGetValue(name, out value) ? value : null;
		}

		public Dictionary<string, string> GetResponseHeaders()
		{
			return responseHeaders;
		}

		/// <summary>
		/// Each call starts a new send, unlike Unity, which throws if a request is sent a second
		/// time.
		/// </summary>
		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			cancel = new System.Threading.CancellationTokenSource();
			operation = new UnityWebRequestAsyncOperation { webRequest = this };
			operation.task = Send();
			return operation;
		}

		private async Task Send()
		{
			try
			{
				var message = new HttpRequestMessage(new HttpMethod(method), url);
				if (uploadHandler != null && uploadHandler.payload != null)
				{
					message.Content = new ByteArrayContent(uploadHandler.payload);
					if (uploadHandler.contentType != null)
					{
						message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(uploadHandler.contentType);
					}
				}
				foreach (KeyValuePair<string, string> header in requestHeaders)
				{
					if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
					{
						message.Content.Headers.Remove(header.Key);
						message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
					}
				}
				// The steps after this await run on a thread-pool thread, unlike Unity, which
				// fills in a request's results on the main thread.
				using (HttpResponseMessage response = await client.SendAsync(message, cancel.Token).ConfigureAwait(false))
				{
					responseCode = (long)response.StatusCode;
					responseHeaders = response.Headers.Concat(response.Content.Headers).ToDictionary(h => h.Key, h => string.Join(", ", h.Value));
					byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					if (downloadHandler != null)
					{
						downloadHandler.Receive(body);
						downloadHandler.isDone = true;
					}
					if (responseCode >= 400)
					{
						error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
					}
				}
			}
			catch (Exception e)
			{
				isNetworkError = true;
				error = e is OperationCanceledException ? "Request aborted" : e.Message;
			}
		}

		public void Abort()
		{
			if (cancel != null)
			{
				cancel.Cancel();
			}
		}

		/// <summary>
		/// Only cancels the send, unlike Unity, whose Dispose also disposes the upload and download
		/// handlers.
		/// </summary>
		public void Dispose()
		{
			Abort();
		}
	}
}
