using System;
using System.IO;

using static System.Environment;
using static System.Environment.SpecialFolder;
using static System.IO.Path;

namespace Core
{
    public static class GeneralOptions
    {
        public static void AddDesktopShortcut(Utilities.Configuration config)
        {
            AddShortcutForExe(config, GetFolderPath(Desktop));
        }

        public static void AddAppMenuShortcut(Utilities.Configuration config)
        {
            AddShortcutForExe(config, GetFolderPath(Programs));
        }

        public static void AddAppToStartUp(Utilities.Configuration config)
        {
            AddShortcutForExe(config, GetFolderPath(Startup));
        }

        /// <summary>
        /// The shortcut points at InstallPath and starts in InstallDir. Its file name is
        /// ShortcutName, which is how DeleteAll finds it again.
        /// </summary>
        public static void AddShortcutForExe(Utilities.Configuration config, string dir)
        {
            var proper = new Properties(config);

            var s = new Utilities.Shortcut();
            s.Link = proper.InstallPath;
            s.Description = AppText.Text["thesis"];
            s.WorkDir = proper.InstallDir;
            var path = Combine(dir, proper.ShortcutName);
            s.Create(path);
        }

        /// <summary>
        /// Tries all three folders whether or not each shortcut was created. File.Delete does not
        /// treat a missing file as an error.
        /// </summary>
        public static void DeleteAll(Utilities.Configuration config)
        {
            Properties proper = new Properties(config);

            string name = proper.ShortcutName;
            RemoveShortcut(Desktop, name);//Desktop shortcuts
            RemoveShortcut(Programs, name);//AppMenu shortcuts
            RemoveShortcut(Startup, name);//Autorun
        }

        public static void RemoveShortcut(SpecialFolder specFolder, string name)
        {
            File.Delete(Combine(GetFolderPath(specFolder), name));
        }
    }
}
