/*
 * Sends HTTP requests through one shared HttpClient on a thread-pool task, then hands each result
 * back through the MainThreadDispatcher. Request builds the message on the calling thread, and the
 * task sends it. The task copies the headers and body into an HttpResponseMessageBasic, or keeps
 * the message of a caught exception, and wraps that in an XResult. Get returns the single instance
 * made when the class is first used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using BrisaTec.Ccg;

namespace BrisaTec.Util
{
    /// <summary>The game's IHttpAccess: requests go out on System.Net.Http; answers come back on the main thread.</summary>
    public static class HttpAccessFactory
    {
        private static readonly IHttpAccess instance = new HttpClientAccess();

        public static IHttpAccess Get()
        {
            return instance;
        }

        private class HttpClientAccess : IHttpAccess
        {
            private static readonly HttpClient client = new HttpClient();

            public void Request(string method, string url, Dictionary<string, IEnumerable<string>> headers, byte[] body, Action<XResult<IHttpResponse>> onResponse)
            {
                // Looked up before Task.Run because Instance may call FindObjectOfType or create
                // the object, and Unity expects those calls on the main thread.
                MainThreadDispatcher dispatcher = GlobalSingleton<MainThreadDispatcher>.Instance;
                var request = new HttpRequestMessage(new HttpMethod(method), url);
                if (body != null)
                {
                    request.Content = new ByteArrayContent(body);
                }
                if (headers != null)
                {
                    foreach (var header in headers)
                    {
                        // Headers that the request headers refuse, such as Content-Type, go on the
                        // content instead, but only when there is a body; otherwise they are
                        // dropped.
                        if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
                        {
                            request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }
                }
                Task.Run(async () =>
                {
                    XResult<IHttpResponse> result;
                    try
                    {
                        using (HttpResponseMessage response = await client.SendAsync(request))
                        {
                            var responseHeaders = new Dictionary<string, IEnumerable<string>>();
                            // A key found in both sets keeps the content's value, since it is
                            // written last; ToArray copies the values so they stay valid after the
                            // response is disposed.
                            foreach (var header in response.Headers.Concat(response.Content.Headers))
                            {
                                responseHeaders[header.Key] = header.Value.ToArray();
                            }
                            byte[] content = await response.Content.ReadAsByteArrayAsync();
                            result = XResult.FromResult<IHttpResponse>(new HttpResponseMessageBasic(response.StatusCode, responseHeaders, content));
                        }
                    }
                    catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is InvalidOperationException)
                    {
                        // Any status code, 404 included, arrives above as a response; only
                        // failures to get one become an error result.
                        result = XResult<IHttpResponse>.FromError(e.Message);
                    }
                    // Queued rather than called here, so onResponse runs on the main thread.
                    dispatcher.Dispatch(() => onResponse(result));
                });
            }
        }
    }
}
