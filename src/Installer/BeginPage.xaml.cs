namespace Installer
{
    using System.Collections.Generic;
    using System.Windows;
    using Core;
    using Core.Installer;
    using Utilities;

    /// <summary>
    /// First page of the installer: product name, license links, shortcut options and the
    /// Install button, which opens InstallPage.
    /// </summary>
    public partial class BeginPage : AlbumPage
    {
        private const string DesktopKey = "opt.desktop";
        private const string MenuKey = "opt.menu";

        private static Configuration Config => InstallApp.Config;

        public BeginPage()
        {
            InitializeComponent();
        }

        public override void OnStart()
        {
            header.Wnd = Wnd;
            header.DisplayName = AppText.Text["display-name"];
            header.Thesis = AppText.Text["thesis"];
            nameText.Text = AppText.Text["display-name"];
            thesisText.Text = AppText.Text["thesis"];

            eulaText.Text = AppText.Text["begin.eula"];
            privacyText.Text = AppText.Text["begin.privacy"];
            desktopText.Text = AppText.Text["opt.desktop"];
            menuText.Text = AppText.Text["opt.menu"];
            installButton.Content = AppText.Text["but.install"];

            desktopBox.IsChecked = Config.Mark(DesktopKey);
            menuBox.IsChecked = Config.Mark(MenuKey);
        }

        private void EulaLink_Click(object sender, RoutedEventArgs e)
        {
            OpenLink("eula", Config["urls.eula"]);
        }

        private void PrivacyLink_Click(object sender, RoutedEventArgs e)
        {
            OpenLink("privacy", Config["urls.privacy"]);
        }

        private static void OpenLink(string name, string url)
        {
            if (string.IsNullOrEmpty(url))
                return;
            try
            {
                System.Diagnostics.Process.Start(url);
            }
            catch
            {
            }
            EventsNode.Send("link", name);
        }

        private void DesktopBox_Click(object sender, RoutedEventArgs e)
        {
            SetOption(DesktopKey, desktopBox.IsChecked == true);
        }

        private void MenuBox_Click(object sender, RoutedEventArgs e)
        {
            SetOption(MenuKey, menuBox.IsChecked == true);
        }

        private static void SetOption(string key, bool on)
        {
            Config.SetMark(key, on);
            EventsNode.Send("settings", new KeyValuePair<string, bool>(key, on));
        }

        private void InstallButton_Click(object sender, RoutedEventArgs e)
        {
            InstallRules.Initialize(Config);
            // the shortcut choices go along if InstallPage restarts the installer as admin
            Wnd.Open(new InstallPage(new[] { DesktopKey, MenuKey }));
        }
    }
}
