using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// A local HTTP server on 127.0.0.1 for the tests: answers each request with the handler's
/// (status, content type, body) and keeps what it received.
/// </summary>
public sealed class TestServer : IDisposable
{
    public class Received
    {
        public string Method;
        public Uri Url;
        public string Body;
        public string ContentType;
    }

    private readonly HttpListener Listener = new HttpListener();
    private readonly Func<HttpListenerRequest, Tuple<int, string, byte[]>> Handler;

    public BlockingCollection<Received> Requests { get; } = new BlockingCollection<Received>();
    public string Url { get; }

    public TestServer(Func<HttpListenerRequest, Tuple<int, string, byte[]>> handler)
    {
        Handler = handler;
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = "http://127.0.0.1:" + port + "/";
        Listener.Prefixes.Add(Url);
        Listener.Start();
        Task.Run(Loop);
    }

    public static Tuple<int, string, byte[]> Answer(string body, string type = "application/json", int status = 200)
        => Tuple.Create(status, type, Encoding.UTF8.GetBytes(body));

    public static Tuple<int, string, byte[]> Answer(byte[] body, string type = "application/octet-stream")
        => Tuple.Create(200, type, body);

    /// <summary>The next received request, or null after the timeout.</summary>
    public Received Next(int timeoutMs = 5000)
        => Requests.TryTake(out var r, timeoutMs) ? r : null;

    private async Task Loop()
    {
        while (Listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await Listener.GetContextAsync(); }
            catch (Exception) { return; }
            string body;
            using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            var answer = Handler(ctx.Request);
            Requests.Add(new Received { Method = ctx.Request.HttpMethod, Url = ctx.Request.Url, Body = body, ContentType = ctx.Request.ContentType });
            ctx.Response.StatusCode = answer.Item1;
            ctx.Response.ContentType = answer.Item2;
            ctx.Response.ContentLength64 = answer.Item3.Length;
            ctx.Response.OutputStream.Write(answer.Item3, 0, answer.Item3.Length);
            ctx.Response.Close();
        }
    }

    public void Dispose()
    {
        Listener.Close();
    }
}
