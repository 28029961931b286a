namespace Core.Installer
{
    using System;
    using System.IO;
    using System.Net.Http;
    using Utilities;

    public class Distributive : MultiDownloader, IDisposable
    {
        private readonly Uri Url;
        private readonly string InstallDir;
        private MemoryStream Buffer;

        public event Utils.UnpackingHandle Installing;

        public Distributive( Uri url, string installDir )
        {
            Url = url;
            InstallDir = installDir;
        }

        public override HttpRequestMessage MakeRequest(HttpMethod method)
            => new HttpRequestMessage( method, Url );

        public override Stream GetStream(HttpResponseMessage res)
        {
            Buffer = new MemoryStream();
            return Buffer;
        }

        public void Install( string[] ignoreList = null )
        {
            Buffer.Position = 0;
            Utils.Unpack( Buffer, InstallDir, Installing, ignoreList );
        }

        public void Dispose()
        {
            if (Buffer != null)
                Buffer.Dispose();
        }
    }
}
