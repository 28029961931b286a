using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Core;
using Core.Installer;
using Utilities;

namespace Installer
{
    public partial class App : InstallApp
    {
        public App() : base( "{B775A058-F96D-4BF1-83CD-FEC46E2A3B95}", InstallRules.Works )
        {
            App.Config = new Configuration( AppConfig.Config );
            Initialize = InstallRules.Initialize;
            BeginPage = new BeginPage();
            Completion = new OfferCompletion();
            AppInstance = new PipeAppInstance( App.Config["name"], "shutdown" );
        }

        private new void Application_Startup( object sender, StartupEventArgs e )
        {
            base.Application_Startup( sender, e );
        }

        private new void Application_Exit( object sender, ExitEventArgs e )
        {
            base.Application_Exit( sender, e );
        }
    }

    public static class AppConfig
    {
        public static string Domen = "vendor.example";

        public static Dictionary<string, string> Config = new Dictionary<string, string>(16)
        {
            {"name",            "AlteTro"},
            {"exe",             "AlteTro.exe" },
            {"publisher",       "AlteTro ltd"},
            {"urls.config",     "https://cdn." + Domen + "/apps/altetro/payload"},
            {"urls.eula",       "https://www." + Domen + "/info/user_agreement"},
            {"urls.privacy",    "https://www." + Domen + "/info/privacy_policy"},
            {"urls.landing",    "https://www." + Domen},
            {"urls.delete",     "https://www." + Domen + "/info/how_to_delete"},
            {"scsaddr",         "https://stats.example"},
            // default flags
            {"noadmin", "1"},
            {"opt.desktop", "1" },
            {"opt.menu", "1" }
        };
    }

    public static class InstallRules
    {
        public static void Initialize( Configuration config )
        {
            Core.Utils.DefineInstallDir( config );
        }

        public static ProcessUnit[] Works { get; } = new[]
        {
            new ProcessUnit( new Core.Installer.GetConfigWork(), 1, "pr.prepare" ),
            new ProcessUnit( new Core.Installer.InstallWork(), 10 ),
            new ProcessUnit( new Core.Installer.RegistrationWork(), 1, "pr.reg" ),
            new ProcessUnit( new Core.Installer.GeneralOptionsSetter(), 1, "pr.reg" )
        };
    }
    
    internal class OfferCompletion : ICompletion
    {
        private const string SlotKey = "slot";
        
        public bool IsActive => Page != null;

        public AlbumPage Page { get; set; }

        public void Initialize( Configuration config )
        {
            var prop = new Properties( config );
            if ( prop.NoMIDEVIO || !config.Contains("offersUrl") ) // skip
                return;

            OSInfo os = OSInfo.Current;
            Uri urlMain = Core.Installer.GetConfigWork.MakeUri(config["offersUrl"],
                            os.Version.ToString(2), os.Arch, config["ap"] );

            string slot = config.Get(SlotKey, null);
            if ( slot != null )
                urlMain = Http.AddQuery( urlMain, new Dictionary<string, string> { { SlotKey, slot } } );

            Page = new InstallerOffers.OfferPage( config, urlMain );
        }

        public IWorkUnit Work { get; private set; } = new StartInstallAppWork();
    }
}
