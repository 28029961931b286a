/*
 * Wraps a shared HttpClient with extension methods that send requests described by ISender
 * objects, download strings and files, and build query strings. Each send goes through
 * SendWithErrorHandle, which asks the sender for its request, sends it through a delegate that
 * picks the HttpClient overload, and passes the response back to the sender's
 * ReceiveResponseAsync. Failures become the HttpException types at the end: RequestException when
 * sending fails, ResponseException when a receiver rejects the status. Init must run before any
 * send, because Client starts as null.
 */
namespace Utilities {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    public static class Http {

        /// <summary>
        /// Shared by every send in the process. A caller may assign its own client here, and Init
        /// then only adjusts headers and protocol.
        /// </summary>
        public static HttpClient Client { get; set; } = null;

        /// <summary>
        /// The handler is created once, with gzip and deflate decompression, and is owned by the
        /// client (disposeHandler true), so disposing Client also disposes the handler.
        /// </summary>
        public static void Init(string userAgent, SecurityProtocolType protocol = SecurityProtocolType.Tls12) {
            if (Client == null) {
                HttpClientHandler handler = new HttpClientHandler();
                handler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                Client = new HttpClient(handler, true);
            }
            // Runs on every call, even when Client already exists: the new agent replaces the old.
            // The protocol setting applies to the whole process.
            Client.DefaultRequestHeaders.Remove("User-Agent");
            Client.DefaultRequestHeaders.Add("User-Agent", userAgent);
            System.Net.ServicePointManager.SecurityProtocol = protocol;
        }

        /// <summary>
        /// Each SendAsync overload differs only in which HttpClient.SendAsync overload its lambda
        /// calls. All of them share the same wrapping and error mapping.
        /// </summary>
        public static async Task SendAsync(this ISender sender) {
            await SendWithErrorHandle(sender, async req => await Client.SendAsync(req));
        }

        /// <summary>
        /// Runs the async version on a thread-pool thread and blocks until it ends. Because
        /// Task.Wait is used, failures surface wrapped in an AggregateException rather than as the
        /// RequestException itself.
        /// </summary>
        public static void Send(this ISender sender) {
            Task.Run(() => SendAsync(sender)).Wait();
        }

        public static async Task SendAsync(this ISender sender, CancellationToken token) {
            await SendWithErrorHandle(sender, async req => await Client.SendAsync(req, token));
        }

        public static void Send(this ISender sender, CancellationToken token) {
            Task.Run(() => SendAsync(sender, token)).Wait();
        }

        public static async Task SendAsync(this ISender sender, HttpCompletionOption completionOption) {
            await SendWithErrorHandle(sender, async req => await Client.SendAsync(req, completionOption));
        }

        public static void Send(this ISender sender, HttpCompletionOption completionOption) {
            Task.Run(() => SendAsync(sender, completionOption)).Wait();
        }

        public static async Task SendAsync(this ISender sender, HttpCompletionOption completionOption, CancellationToken token) {
            await SendWithErrorHandle(sender, async req => await Client.SendAsync(req, completionOption, token));
        }

        public static void Send(this ISender sender, HttpCompletionOption completionOption, CancellationToken token) {
            Task.Run(() => SendAsync(sender, completionOption, token)).Wait();
        }

        /// <summary>
        /// The result is whatever SimpleSender reports after the send. A failure thrown by the send
        /// still propagates instead of turning into false.
        /// </summary>
        public static async Task<bool> SendGetAsync(Uri uri) {
            SimpleSender s = new SimpleSender(uri);
            await SendAsync(s);
            return s.IsSuccess;
        }

        /// <summary>
        /// Data stays null only if no receive ran; a non-success or 204 response throws
        /// ResponseException before any value is returned.
        /// </summary>
        public static async Task<string> GetStringAsync(Uri uri) {
            StringDownloader s = new StringDownloader(uri);
            await SendAsync(s);
            return s.Data;
        }

        /// <summary>
        /// A zero or negative timeout means no limit. Otherwise the token cancels after the
        /// timeout. With the default completion option, HttpClient reads the whole body inside
        /// SendAsync, so the limit covers the body too, and expiry surfaces as a cancellation
        /// exception.
        /// </summary>
        public static async Task<string> GetStringAsync(Uri uri, TimeSpan timeout) {
            if (timeout <= TimeSpan.Zero) {
                return await GetStringAsync(uri);
            }
            using (var cancellation = new CancellationTokenSource(timeout)) {
                StringDownloader s = new StringDownloader(uri);
                await SendAsync(s, cancellation.Token);
                return s.Data;
            }
        }

        public static string GetString(Uri uri) {
            StringDownloader s = new StringDownloader(uri);
            Send(s);
            return s.Data;
        }

        /// <summary>
        /// The downloader decides the final path, which is read before disposal and returned.
        /// </summary>
        public static async Task<string> DownloadFileAsync(Uri url, string filePath) {
            using (var downloader = new FileMultiDownloader(url, filePath)) {
                await downloader.DownloadAsync();
                return downloader.FilePath;
            }
        }

        public static async Task<string> DownloadFileAsync(Uri url, string dir, string defaultName) {
            using (var downloader = new FileMultiDownloader(url, dir, defaultName)) {
                await downloader.DownloadAsync();
                return downloader.FilePath;
            }
        }

        public static async Task<string> DownloadFileAsync(Uri url, string dir, string defaultName, IReadProgress progress) {
            using (var downloader = new FileMultiDownloader(url, dir, defaultName)) {
                downloader.ReadProgress = progress;
                await downloader.DownloadAsync();
                return downloader.FilePath;
            }
        }

        /// <summary>
        /// True only for 2xx codes other than 204. So an empty 204 reply counts as failure for the
        /// downloaders below.
        /// </summary>
        public static bool SuccessAndContent(this HttpResponseMessage res) {
            return res.IsSuccessStatusCode && res.StatusCode != HttpStatusCode.NoContent;
        }

        /// <summary>
        /// Kept as a completed task that callers can reuse.
        /// </summary>
        public static Task CompletedTask { get; } = Task.FromResult(0);

        public static async Task ReadContentAsync(HttpResponseMessage response, System.IO.Stream dest, IReadProgress progress, int bufferSize = 8192) {
            await ReadContentAsync(response, dest, progress, System.Threading.CancellationToken.None, bufferSize);
        }
        /// <summary>
        /// ContentLength is null when the header is absent, so progress receivers must handle an
        /// unknown total. The loop stops on a zero-byte read (end of stream) or once cancellation
        /// is requested. Progress is reported only after each chunk is written to dest.
        /// </summary>
        public static async Task ReadContentAsync(HttpResponseMessage response, System.IO.Stream dest, IReadProgress progress, System.Threading.CancellationToken cancellationToken, int bufferSize = 8192) {
            progress.ContentLength = response.Content.Headers.ContentLength;
            System.IO.Stream src = await response.Content.ReadAsStreamAsync();
            byte[] buffer = new byte[bufferSize];
            int bytes;
            do {
                bytes = await src.ReadAsync(buffer, 0, buffer.Length, cancellationToken);
                if (bytes > 0) {
                    await dest.WriteAsync(buffer, 0, bytes, cancellationToken);
                    await progress.ReadedAsync(bytes);
                }
            } while (bytes != 0 && !cancellationToken.IsCancellationRequested);
        }

        /// <summary>
        /// FileNameStar, the RFC 5987 encoded form, is preferred over FileName.
        /// </summary>
        public static string GetFileNameFromHeaders(HttpResponseMessage res) {
            string fileName = res.Content.Headers.ContentDisposition?.FileNameStar;
            if (string.IsNullOrEmpty(fileName)) {
                fileName = res.Content.Headers.ContentDisposition?.FileName;
            }
            if (!string.IsNullOrEmpty(fileName)) {
                // A lone quote character both starts and ends with a quote, so Substring(1, -1)
                // throws and null is returned. For "\"a.txt\"", the result is "a.txt".
                try {
                    if (fileName.StartsWith("\"") && fileName.EndsWith("\"")) {
                        fileName = fileName.Substring(1, fileName.Length - 2);
                    }
                } catch (ArgumentOutOfRangeException) {
                    return null;
                }
            }
            return fileName;
        }

        public static Uri AddQuery(this Uri uri, IDictionary<string, string> pars) {
            UriBuilder builder = new UriBuilder(uri);
            // UriBuilder.Query includes the leading '?', so it is trimmed here so that only the
            // pairs are rebuilt.
            string oldQuery = builder.Query.TrimStart(new[] { '?' });
            StringBuilder query = new StringBuilder(oldQuery);
            if (!string.IsNullOrEmpty(oldQuery) && oldQuery.Last() != '&') {
                query.Append('&');
            }
            foreach (var pair in pars) {
                if (!string.IsNullOrEmpty(pair.Key)) {
                    query.Append(Uri.EscapeDataString(pair.Key));
                    query.Append("=");
                    if (!string.IsNullOrEmpty(pair.Value)) {
                        query.Append(Uri.EscapeDataString(pair.Value));
                    }
                    query.Append('&');
                }
            }
            // Removes the last appended '&', whether it came from a new pair or from the separator
            // added after the old query. When nothing was appended, the old query is left
            // untouched.
            if (query.Length > oldQuery.Length) {
                query.Remove(query.Length - 1, 1);
            }

            builder.Query = query.ToString();
            return builder.Uri;
        }

        /// <summary>
        /// Items are read as alternating key and value, so ("a", "1", "b") gives a=1 and b with an
        /// empty value. A null item in a key position leaves key null, so the next item becomes the
        /// key. A repeated key makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public static Uri AddQuery(this Uri uri, params string[] query) {
            Dictionary<string, string> pars = new Dictionary<string, string>();
            string key = null;
            foreach (var item in query) {
                if (key == null) {
                    key = item;
                } else {
                    pars.Add(key, item);
                    key = null;
                }
            }
            if (key != null) {
                pars.Add(key, "");
            }
            return AddQuery(uri, pars);
        }

        /// <summary>
        /// isReceive separates the two sources of InvalidOperationException. Before a response
        /// arrives, it comes from HttpClient rejecting a request message already sent, and it is
        /// rewrapped. After that, it comes from the receiver and is rethrown as is. Cancellation
        /// exceptions are not caught and pass through unchanged. The request and the response are
        /// both disposed here, so receivers must finish reading inside ReceiveResponseAsync.
        /// </summary>
        private static async Task SendWithErrorHandle(ISender sender, Func<HttpRequestMessage, Task<HttpResponseMessage>> sendFunc) {
            bool isReceive = false;
            using (var request = sender.Request) {
                try {
                    using (var res = await sendFunc(request)) {
                        isReceive = true;
                        await sender.ReceiveResponseAsync(res);
                    }
                } catch (InvalidOperationException e) {
                    if (isReceive) {
                        throw;
                    }
                    throw new RequestException(request, "The request message was already sent", e);
                } catch (HttpRequestException e) {
                    throw new RequestException(request, e.Message, e);
                }
            }
        }
    }

    /// <summary>
    /// Subclasses supply the request and the target stream. The stream is not disposed here, so its
    /// owner must close it.
    /// </summary>
    public abstract class SingleDownloader: ISender {

        public abstract HttpRequestMessage Request { get; }

        public long? ContentLength { get; private set; }

        public abstract System.IO.Stream GetStream(HttpResponseMessage res);

        /// <summary>
        /// ContentLength is recorded before copying, so it is available to GetStream and holds null
        /// when the header is missing.
        /// </summary>
        public async Task ReceiveResponseAsync(HttpResponseMessage res) {
            if (res.SuccessAndContent()) {
                ContentLength = res.Content.Headers.ContentLength;
                System.IO.Stream dest = GetStream(res);
                await res.Content.CopyToAsync(dest);
            } else {
                throw new ResponseException(res);
            }
        }
    }

    public class StringDownloader : ISender {
        readonly Uri Url;

        public string Data { get; private set; }

        /// <summary>
        /// A new message is built on each read, because a message can be sent only once.
        /// </summary>
        public HttpRequestMessage Request => new HttpRequestMessage(HttpMethod.Get, Url);


        public long? ContentLength { get; private set; }

        public StringDownloader(Uri uri) {
            Url = uri;
        }

        /// <summary>
        /// Data is set only on a 2xx response other than 204. Any other response throws
        /// ResponseException, which carries the status code.
        /// </summary>
        public async Task ReceiveResponseAsync(HttpResponseMessage res) {
            if (res.SuccessAndContent()) {
                ContentLength = res.Content.Headers.ContentLength;
                Data = await res.Content.ReadAsStringAsync();
            } else {
                throw new ResponseException(res);
            }
        }
    }

    /// <summary>
    /// Method and URL are copied from the request when the exception is built, so they stay
    /// readable after the request is disposed.
    /// </summary>
    public class HttpException : Exception {
        public string Method { get; }
        public Uri Url { get; }

        public HttpException(HttpRequestMessage request, string message) : base(message) {
            Url = request.RequestUri;
            Method = request.Method.Method;
        }
        public HttpException(HttpRequestMessage request, string message, Exception innerException) : base(message, innerException) {
            Url = request.RequestUri;
            Method = request.Method.Method;
        }
    }

    public class RequestException : HttpException {
        public RequestException(HttpRequestMessage request, string message, Exception innerException) : base(request, message, innerException) {
        }

        /// <summary>
        /// Passes the message, URL and method as alternating name and value entries, followed by
        /// any extra parameters, to the logger under "request error".
        /// </summary>
        public void WriteTo(Logger logger, params object[] parameters) {
            List<object> obj = new List<object>() { "msg", Message, "url", Url, "method", Method };
            obj.AddRange(parameters);
            logger.Write("request error", obj.ToArray());
        }
    }

    public class ResponseException : HttpException {
        public int Code { get; }

        /// <summary>
        /// The reason phrase becomes the message. The URL and method come from the request the
        /// response is tied to.
        /// </summary>
        public ResponseException(HttpResponseMessage response) : base(response.RequestMessage, response.ReasonPhrase) {
            Code = (int)response.StatusCode;
        }
        public ResponseException(HttpRequestMessage request, int code, string message) : base(request, message) {
            Code = code;
        }

        /// <summary>
        /// Uses the same alternating name and value layout as RequestException.WriteTo, with the
        /// status code added at the end.
        /// </summary>
        public object[] GetParameters() {
            return new object[] { "msg", Message, "url", Url, "method", Method, "code", Code };
        }
    }
}
