using System;
using System.IO;
using System.Reflection;

namespace Core
{
    public class Lang
    {
        public string Code { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Two Lang values are equal when their Code matches. A bare string equal to the Code also
        /// counts as equal, but only in this direction; the string's own Equals won't match a Lang.
        /// </summary>
        public override bool Equals(object obj)
        {
            if(obj is Lang item)
            {
                return item.Code == Code;
            }
            else if(obj is string name)
            {
                return name == Code;
            }
            return false;
        }

        /// <summary>
        /// Hashes Code only, to agree with Equals. A null Code throws here.
        /// </summary>
        public override int GetHashCode()
        {
            return Code.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public struct Properties
    {
        public Utilities.Configuration Config { get; }

        public Properties(Utilities.Configuration config)
        {
            Config = config;
        }

        public string Name => Config["name"];
        public string InstallerName => Config.Get("NameInstaller", Name);
        /// <summary>
        /// The file name comes from the localized display name, so creating and deleting shortcuts
        /// must use the same text table.
        /// </summary>
        public string ShortcutName => AppText.Text["display-name"] + ".lnk";
        public string InstallDir => Config["dir.install"];// # install direcotry
        public string InstallFile => Config["exe"];// # release exe (*.exe)
        public string InstallPath => Path.Combine(InstallDir, InstallFile);

        public string CurrentExe => Assembly.GetExecutingAssembly().Location;
        public string CurrentDir => Path.GetDirectoryName(CurrentExe);

        /// <summary>
        /// Falls back to name plus "Uninstaller.exe"; for example, name "Hub" gives
        /// "HubUninstaller.exe".
        /// </summary>
        public string UninstallerFile => Config.Contains("uninstaller") ? Config["uninstaller"] : (Config["name"] + "Uninstaller.exe");// #; uninstaller name

        public string AppPath => Config.Contains("app-path") ? Config["app-path"] : Name;// #; app subdir in registry
        /// <summary>
        /// The path is relative to a registry hive; for example, app-path "Vendor\App" gives
        /// "SOFTWARE\Vendor\App".
        /// </summary>
        public string AppRegKey => Path.Combine("SOFTWARE", AppPath);
        public string AppDataDir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppPath);
        public string AppDataLocalDir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppPath);

        public string TempDir => Path.Combine(Path.GetTempPath(), InstallerName);
        public bool IsCompleted => Config.Mark("complete");
        /// <summary>
        /// True only when "ap" is present and its value starts with lowercase "s".
        /// </summary>
        public bool NoMIDEVIO => Config.Contains("ap") && Config["ap"].StartsWith("s");
        public bool SkipRemoteConfigFetch => Config.Mark("skipremoteconfig");
    }
}
