using System;
using System.Diagnostics;
using System.IO;
using Utilities;
using static Utilities.Registry;

namespace Core.Installer
{
    /// <summary>
    /// Регистрация продукта в реестре
    /// </summary>
    public class RegistrationWork : IWorkUnit
    {
        public void Run( Configuration config )
        {
            Properties prop = new Properties( config );
            if (prop.IsCompleted)
            {
                string mainExe = prop.InstallPath;
                string version = FileVersionInfo.GetVersionInfo( mainExe ).FileVersion;
                config["version"] = version;

                Uninstall uninstall = new Uninstall
                {
                    Uninstaller = Path.Combine( config["dir.install"], prop.UninstallerFile ),
                    DisplayName = AppText.Text["display-name"],
                    InstallLocation = prop.InstallDir,
                    Publisher = config["publisher"],
                    DisplayIcon = mainExe,
                    AboutLink = config["urls.landing"],
                    HelpLink = config["urls.delete"],
                    Version = version
                };
                uninstall.Write( config["name"] );

                try
                {
                    using (var sw = CU.Create( prop.AppRegKey ))
                    {
                        if ( config.Contains("ap") && !prop.NoMIDEVIO )
                            sw.SetValue("ap", config["ap"]);

                        if ( config.Contains("reportUrl") )
                            sw.SetValue("report", config["reportUrl"]);
                    }
                }
                catch(KeyException){}
            }
        }
    }
}
