/*
 * Holds the install and uninstall steps. InstallWork first tries to unpack a distribution embedded
 * in resources. It downloads through Distributive into a temp folder only when that embedded path
 * is absent or returns false. Download and install progress are merged into a single 0–1 value,
 * and every failure is wrapped in a WorkException with a localized header. RegistrationWork, after
 * a completed install, records the installed exe's version, writes the uninstall entry and stores
 * optional values under the app key. UninstallTasks.Uninstalling works through files, data
 * folders, shortcuts and registry entries in turn, skipping each failure, and then marks the
 * configuration complete.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using Utilities;
using Utilities.Registry;

namespace Core
{
    /// <summary>
    /// Pairs a localized header with the message, so callers can show an error title and its detail
    /// separately.
    /// </summary>
    public class WorkException : Exception 
    {
       public string Header { get; }

       public WorkException(string header, string message) : base(message)
       {
          Header = header;
       }
    } // WorkException

    public class InstallWork : IWorkUnit, IProgressUnit, IMessageUnit, IReadProgress
    {
        public InstallWork()
	    {
            IgnorePackFiles = null;
        }
	    /// <summary>
	    /// The list is passed unchanged to both unpack paths.
	    /// </summary>
	    public InstallWork(string[] ignoreList)
	    {
            IgnorePackFiles = ignoreList;
	    }

        public void Run(Configuration config)
        {
            // An exception thrown by the resource path does not fall through to the download; only
            // a false return from UnpackFromResources does.
            try
            {
                // установка из ресурсов 
                if (config.Contains("inside-distr") && 
                    Utils.UnpackFromResources(config["inside-distr"], 
                                              config["dir.install"], 
                                              Distr_Installing, 
                                              IgnorePackFiles))
                {
                    config.SetMark("complete", true);
                    // The "resource" detail lets listeners tell this path apart from the download
                    // path, which sends an empty detail.
                    EventsNode.Send("complete", "resource");
                    return;
                }
            }
            catch (Exception ex)
            {
                 throw new WorkException(AppText.Text["err.install"], ex.Message);
            }

            // This runs outside the try blocks, so a malformed urls.distr propagates as its own
            // exception rather than as a WorkException.
            UriBuilder builder = new UriBuilder(config["urls.distr"]);
            
            string tempPath = Path.Combine(Path.GetTempPath(), config["name"]);			
            using (Distributive distr = new Distributive(builder.Uri,
                                                         config["dir.install"],
                                                         tempPath))
            {
                try
                {
                    // Resetting the counter makes a repeated Run count from zero.
                    BytesDownload = 0;
                    distr.ReadProgress = this;
                    distr.Installing += Distr_Installing;
                    // Wait blocks until the download finishes and wraps any failure in an
                    // AggregateException. That is why the first catch looks at InnerException.
                    distr.DownloadAsync().Wait();
                    EventsNode.Send("downloaded", "");
                    // Installation starts only after the "downloaded" event, from the file or
                    // buffer that Distributive filled.
                    distr.Install(IgnorePackFiles);
                    config.SetMark("complete", true);
                    EventsNode.Send("complete", "");
                }
                catch (AggregateException ex)
                {
                    // Only the first inner exception is checked; an HTTP failure is reported under
                    // the download header, and anything else under the install header.
                    HttpException httpEx = ex.InnerException as HttpException;
                    if (httpEx != null)
                    {
                        throw new WorkException(AppText.Text["err.download"],
                                                httpEx.Message);
                    }
                    else
                    {
                        throw new WorkException(AppText.Text["err.install"], ex.Message);
                    }
                }
                catch (Exception ex)
                {
                    throw new WorkException(AppText.Text["err.install"], ex.Message);
                }
            } // using
        }
        
        /// <summary>
        /// Receives unpack progress. For current 5 and total 10, the fraction is 0.5, the overall
        /// progress is 0.85 and the message ends with " 5 / 10". With a total of 0, only the text
        /// is sent.
        /// </summary>
        private void Distr_Installing(int current, int total)
        {
            string msg = AppText.Text["pr.install"];
            if (total > 0)
            {
                CalcProgress((double)current / total, false);
                msg += $" {current} / {total}";
            }
            MessageChanged?.Invoke(msg);
        }
    
        #region interfaces
        public event Action<double> ProgressChanged;
        public event Action<string> MessageChanged;
        #endregion
        
        #region IReadProgress
        public long? ContentLength { get; set; }
        /// <summary>
        /// When the content length is unknown or zero, chunks are neither counted nor reported. For
        /// example, 3,670,016 of 7,340,032 bytes shows about 3.50 / 7.00 MB and an overall progress
        /// of 0.35.
        /// </summary>
        public Task ReadedAsync(int bytes)
        {
            if (ContentLength.HasValue && 
                   (ContentLength.Value > 0))
            {
                const int BinMB = 1024 * 1024;
                BytesDownload += bytes;
                double down = BytesDownload / (double)BinMB;
                double total = ContentLength.Value / (double)BinMB;
                MessageChanged?.Invoke(AppText.Text["pr.download"] + string.Format(" {0:F} / {1:F} MB", down, total));
                CalcProgress(BytesDownload / (double)ContentLength.Value, true);
            }
            
            // The work is synchronous, so an already completed task is returned.
            return Task.FromResult(0);
        }
        #endregion

        private void CalcProgress(double progress, bool isDownload)
        {
            // The download fills 0–0.7 and the install fills 0.7–1.0, so a download fraction of
            // 1.0 and an install fraction of 0 both give 0.7.
            double overall = isDownload ? (progress * 0.7) : (progress * (1 - 0.7) + 0.7);
            ProgressChanged?.Invoke(overall);
        }

        private long BytesDownload;
        private readonly string[] IgnorePackFiles;
    }
    
    public class RegistrationWork : IWorkUnit
    {
       public void Run(Configuration config)
       {
            Properties props = new Properties(config);
            // Nothing is registered unless Properties reports the install as completed.
            if (props.IsCompleted)
            {                
                string distrExePath = props.InstallPath;
                string version = System.Diagnostics.FileVersionInfo.GetVersionInfo(distrExePath).FileVersion;
                // The version read from the installed exe is saved to the configuration and also
                // written to the uninstall entry.
                config["version"] = version;
                    
                Uninstall uninstall = new Uninstall()
                {
                    Uninstaller = Path.Combine(config["dir.install"], props.UninstallerFile),
                    DisplayName = AppText.Text["display-name"],
                    InstallLocation = props.InstallDir,
                    Publisher = config["publisher"],
                    DisplayIcon = distrExePath,
                    AboutLink = config["urls.landing"],
                    HelpLink = config["urls.delete"],
                    Version = version
                };
                // The uninstall entry is written before the app key, so it stays in place even if
                // the key step below fails.
                uninstall.Write(config["name"], RegistryView.Default); 

                try
                {
                    using (var subkey = CU.Create(props.AppRegKey, RegistryView.Default))
                    {
                        // "ap" is stored only when configured and when props.NoMIDEVIO is false.
                        if (config.Contains("ap") && !props.NoMIDEVIO)
                        {
                          subkey.SetValue("ap", config["ap"]);
                        }
                        if (config.Contains("reportUrl"))
                        {
                           // Stored under the name "report"; Uninstalling reads it back into
                           // config["reportUrl"].
                           subkey.SetValue("report", config["reportUrl"]);
                        }
                    }
                }
                catch (KeyException)
                {
                    // ignore
                }
            }
       }
    }

    public class StartInstallAppWork : IWorkUnit
    {
        public void Run(Configuration config)
        {
            Utils.StartInstallApp(config);
        }
    }

    public static class UninstallTasks
    {
        public static void Uninstalling(Configuration config)
        {
            Properties props = new Properties(config);

            string installDir = props.CurrentDir;
            // Each subfolder is deleted recursively, and one failure does not stop the others.
            foreach (string subDir in Directory.EnumerateDirectories(props.CurrentDir))
            {
                try
                {
                    Directory.Delete(subDir, true);
                }
                catch (IOException) { }
                catch(UnauthorizedAccessException) { }
            }
            
            // Every file in the folder is deleted except the one named like the current exe.
            string exeName = Path.GetFileName(props.CurrentExe);
            foreach (string file in Directory.EnumerateFiles(installDir))
            {
                if (Path.GetFileName(file) != exeName)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (IOException) { }
                    catch (UnauthorizedAccessException) { }
                }
            }
            
            DeleteDir(props.AppDataDir);
            DeleteDir(props.AppDataLocalDir);            
            DeleteDir(props.TempDir);
            
            // Removes the entries added by GeneralOptionsSetter.
            GeneralOptions.DeleteAll(config);
            
            try
            {
                // "report" and "ap" are copied into the configuration before the key tree is
                // deleted, after which they would be gone. If this open fails, the SOFTWARE
                // subtree deletion below is skipped too.
                using (var subkey = CU.OpenRead(props.AppRegKey, RegistryView.Default))
                {
                    string reportUrl = subkey.GetValue("report") as string;
                    if (!string.IsNullOrEmpty(reportUrl))
                    {
                        config["reportUrl"] = reportUrl;
                    }
                    string ap = subkey.GetValue("ap") as string;
                    if (!string.IsNullOrEmpty(ap))
                    {
                        config["ap"] = ap;
                    }
                }

                using (var regKey = CU.OpenWrite("SOFTWARE", RegistryView.Default))
                {
                    regKey.DeleteSubKeyTree(props.AppPath);
                }
            }
            catch (KeyException)
            {
                // ignore
            }
            catch (ArgumentException)
            {
                // ignore
            }
            catch (IOException)
            {
                // ignore
            }
            catch (System.Security.SecurityException)
            {
                // ignore
            }
            catch (UnauthorizedAccessException)
            {
                // ignore
            }
            
            try
            {
                // The uninstall entry is removed in its own try block, so an earlier registry
                // failure does not prevent it.
                Uninstall.Delete(props.Name, RegistryView.Default);
            }
            catch (KeyException)
            {
                // ignore
            }
            catch (ArgumentException)
            {
                // ignore
            }
            catch (IOException)
            {
                // ignore
            }
            catch (System.Security.SecurityException)
            {
                // ignore
            }
            catch (UnauthorizedAccessException)
            {
                // ignore
            }
            
            // Set even when individual deletions failed.
            config.SetMark("complete", true);
        }

        /// <summary>
        /// DirectoryNotFoundException must be caught before IOException, its base type.
        /// </summary>
        private static void DeleteDir(string path)
        {
            try
            {
                Directory.Delete(path, true);
            }
            catch (UnauthorizedAccessException) 
            { 
                // ignore
            }
            catch (DirectoryNotFoundException)
            {
                // папки вообще может и не быть
            }
            catch (IOException)
            {
                // a file in use stays; the uninstall goes on
            }
        }
    }
} // namespace Core
