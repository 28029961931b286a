using System;
using Microsoft.Win32;

namespace Utilities
{
    /// <summary>
    /// Registry entries of the installed product.
    /// </summary>
    public static class Registry
    {
        public class KeyException : Exception
        {
            public KeyException(string key, Exception inner) : base("Registry key " + key + ": " + inner.Message, inner) { }
        }

        /// <summary>
        /// HKEY_CURRENT_USER
        /// </summary>
        public static class CU
        {
            /// <summary>
            /// Opens the key for writing, creating it when missing.
            /// </summary>
            public static RegistryKey Create(string subKey)
            {
                try
                {
                    return Microsoft.Win32.Registry.CurrentUser.CreateSubKey(subKey);
                }
                catch (Exception e) when (e is UnauthorizedAccessException || e is System.Security.SecurityException || e is System.IO.IOException)
                {
                    throw new KeyException(subKey, e);
                }
            }
        }

        /// <summary>
        /// The product's entry in the list of installed programs.
        /// </summary>
        public class Uninstall
        {
            public const string Root = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

            public string Uninstaller { get; set; }
            public string DisplayName { get; set; }
            public string InstallLocation { get; set; }
            public string Publisher { get; set; }
            public string DisplayIcon { get; set; }
            public string AboutLink { get; set; }
            public string HelpLink { get; set; }
            public string Version { get; set; }

            public void Write(string name)
            {
                using (var key = CU.Create(Root + "\\" + name))
                {
                    key.SetValue("UninstallString", "\"" + Uninstaller + "\"");
                    key.SetValue("DisplayName", DisplayName ?? name);
                    key.SetValue("InstallLocation", InstallLocation ?? string.Empty);
                    key.SetValue("Publisher", Publisher ?? string.Empty);
                    key.SetValue("DisplayIcon", DisplayIcon ?? string.Empty);
                    key.SetValue("URLInfoAbout", AboutLink ?? string.Empty);
                    key.SetValue("HelpLink", HelpLink ?? string.Empty);
                    key.SetValue("DisplayVersion", Version ?? string.Empty);
                    key.SetValue("NoModify", 1, RegistryValueKind.DWord);
                    key.SetValue("NoRepair", 1, RegistryValueKind.DWord);
                }
            }
        }
    }
}
