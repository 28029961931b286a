namespace Utilities
{
    using System;
    using System.IO;
    using System.Net.Http;
    using System.Threading.Tasks;

    /// <summary>
    /// A request sent by Http.Send: the message to send and the handling of its response.
    /// </summary>
    public interface ISender
    {
        HttpRequestMessage Request { get; }

        Task ReceiveResponseAsync(HttpResponseMessage res);
    }

    /// <summary>
    /// Told of each block read while a download runs.
    /// </summary>
    public interface IReadProgress
    {
        long? ContentLength { get; set; }

        Task ReadedAsync(int bytes);
    }

    /// <summary>
    /// A GET whose only result is whether the server answered with success.
    /// </summary>
    public class SimpleSender : ISender
    {
        private readonly Uri Url;

        public bool IsSuccess { get; private set; }

        public SimpleSender(Uri url)
        {
            Url = url;
        }

        public HttpRequestMessage Request => new HttpRequestMessage(HttpMethod.Get, Url);

        public Task ReceiveResponseAsync(HttpResponseMessage res)
        {
            IsSuccess = res.IsSuccessStatusCode;
            return Http.CompletedTask;
        }
    }

    /// <summary>
    /// Downloads a response body into the stream that GetStream gives, reporting each block to
    /// ReadProgress. A failed request or answer surfaces as an HttpException.
    /// </summary>
    public abstract class MultiDownloader : ISender
    {
        public IReadProgress ReadProgress { get; set; }

        public abstract HttpRequestMessage MakeRequest(HttpMethod method);

        public abstract Stream GetStream(HttpResponseMessage res);

        public HttpRequestMessage Request => MakeRequest(HttpMethod.Get);

        public async Task DownloadAsync()
        {
            await this.SendAsync(HttpCompletionOption.ResponseHeadersRead);
        }

        public async Task ReceiveResponseAsync(HttpResponseMessage res)
        {
            if (!res.SuccessAndContent())
                throw new ResponseException(res);
            Stream dest = GetStream(res);
            if (ReadProgress != null)
                await Http.ReadContentAsync(res, dest, ReadProgress);
            else
                await res.Content.CopyToAsync(dest);
            await dest.FlushAsync();
        }
    }

    /// <summary>
    /// Downloads into a file: the given path, or the name from the response headers (else the
    /// default name) in the given directory.
    /// </summary>
    public class FileMultiDownloader : MultiDownloader, IDisposable
    {
        private readonly Uri Url;
        private readonly string Dir;
        private readonly string DefaultName;
        private FileStream File;

        public string FilePath { get; private set; }

        public FileMultiDownloader(Uri url, string filePath)
        {
            Url = url;
            FilePath = filePath;
        }

        public FileMultiDownloader(Uri url, string dir, string defaultName)
        {
            Url = url;
            Dir = dir;
            DefaultName = defaultName;
        }

        public override HttpRequestMessage MakeRequest(HttpMethod method)
            => new HttpRequestMessage(method, Url);

        public override Stream GetStream(HttpResponseMessage res)
        {
            if (Dir != null)
                FilePath = Path.Combine(Dir, Http.GetFileNameFromHeaders(res) ?? DefaultName);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            File = new FileStream(FilePath, FileMode.Create);
            return File;
        }

        public void Dispose()
        {
            File?.Dispose();
        }
    }
}
