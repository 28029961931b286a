/*
 * Downloads a distribution through the MultiDownloader base and installs it. GetStream decides
 * where the response body goes: a response whose header file name ends in ".exe" is written to a
 * file under DownloadDir, and any other response goes to an in-memory buffer. Install must run
 * after the download finishes. It either runs the saved exe with an unpack argument and waits for
 * it, or rewinds the buffer and unpacks it with Utils.Unpack, reporting through the Installing
 * event. Dispose releases whichever of the two streams was created.
 */
using System;
using System.Net.Http;
using System.IO;
using System.Diagnostics;
using Utilities;

namespace Core
{
    public class Distributive : MultiDownloader, IDisposable
    {
        public Distributive(Uri url, string installDir, string downloadDir)	
        {				
            Url = url;	
            InstallDir = installDir;		
            DownloadDir = downloadDir;   			
        }

        public override HttpRequestMessage MakeRequest(HttpMethod method)
        {
            return new HttpRequestMessage(method, Url);
        }

        public override Stream GetStream(HttpResponseMessage res)
        {
            string fileName = Http.GetFileNameFromHeaders(res);
            // The EndsWith check is case-sensitive, so a name ending in ".EXE" is buffered in
            // memory instead of saved to a file.
            if (!string.IsNullOrEmpty(fileName) && fileName.EndsWith(".exe"))
            {
                Directory.CreateDirectory(DownloadDir);
                FilePath = Path.Combine(DownloadDir, fileName);
                // FileMode.Create overwrites a file of the same name left by an earlier run.
                FileStream = File.Open(FilePath, FileMode.Create);
                return FileStream;
            }

            Buffer = new MemoryStream();
            return Buffer;
        }

        public void Install(string[] ignoreList = null)
        {
            if (FileStream != null)
            {
		        // Closing flushes the file and releases its handle before the process is started
		        // from it.
		        FileStream.Close(); 

                // A total of 0 lets the handler show a message without moving the progress bar.
                Installing?.Invoke(0, 0);
                // For example, an InstallDir of C:\App gives the argument /unpack="C:\App".
                string args = string.Format(ArgsTmpl, "unpack", InstallDir);
                ProcessStartInfo info = new ProcessStartInfo(FilePath, args)
                {
                     CreateNoWindow = true,
                     UseShellExecute = false				
                };
                using (var proc = Process.Start(info))
                {
                    proc.WaitForExit();
                    if (proc.ExitCode != 0)
                    {
                        throw new Utils.UnpackException("Distributive not found");
                    }
                }
            }
            else
            {
                // The download leaves the position at the end, so the buffer is rewound before
                // unpacking.
                Buffer.Position = 0;
                Utils.Unpack(Buffer, InstallDir, Installing, ignoreList);
            }
        }

        public event Utils.UnpackingHandle Installing;

        #region IDisposable
        public void Dispose()
        {
           if (FileStream != null)
           {
               FileStream.Dispose();
           }
           if (Buffer != null)
           {
               Buffer.Dispose();
           }
        }
        #endregion 

        private readonly Uri Url;
        private readonly string InstallDir;
        private readonly string DownloadDir;
        private MemoryStream Buffer;
        private FileStream FileStream;
        private string FilePath;
        private const string ArgsTmpl = "/{0}=\"{1}\"";
    } // Distributive
} // namespace Core
