namespace Core.Installer
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows;

    using Utilities;

    using Setting = System.Collections.Generic.KeyValuePair<string, bool>;

    public class InstallApp : Application
    {
        public static Configuration Config { get; protected set; }

        public static ICompletion Completion { get; protected set; } = new CompletionWithStartApp();

        public static IAppInstance AppInstance { get; set; }

        protected AlbumWindow Wnd;

        protected AlbumPage BeginPage;

        protected Action<Configuration> Initialize;

        private readonly SingleInstance Instance;

        private readonly IEnumerable<ProcessUnit> Works;

        protected InstallApp( string instanceName, IEnumerable<ProcessUnit> works )
        {
            Instance = new SingleInstance( instanceName );
            Works = works;
        }

        protected void Application_Startup( object sender, StartupEventArgs e )
        {
            Config.Merge( Args.GetDict( e.Args ), true );

            Statistics.Initialize( Config );

            if (Config.Contains("unpack") && Config["unpack"].Length > 0)
            {
                int code = 1;

                try
                {
                    if ( Config.Contains("inside-distr") )
                        if ( Utils.UnpackFromResources(Config["inside-distr"], Config["unpack"]) )
                            code = 0;
                }
                catch (SystemException) { }

                Shutdown( code );
                return;
            }

            if ( !Instance.Startup(NextAppStartup) )
            {
                Shutdown();
                return;
            }

            string[] supportedLang = (FindResource("supportedLangs") as Lang[])
                                        .Select(l => l.Code).ToArray();
            AppText.Init( "Installer.Texts.{0}.txt", supportedLang );
            AppText.SetLang( Config.Contains("lang") ? Config["lang"] : CultureInfo.CurrentUICulture.Name.Substring(0, 2) );
            Config["lang"] = AppText.CurrentLang;
            Config["initlang"] = AppText.CurrentLang;

            InstallPage.Config = Config;
            InstallPage.Works = Works;

            if ( Config.Contains("silent") )
            {
                ShutdownMode = ShutdownMode.OnExplicitShutdown;
                try
                {
                    if (AppInstance?.IsRunning == true)
                    {
                        AppInstance.Stop();
                        if (AppInstance.IsRunning)
                        {
                            Shutdown( 1 );
                            return;
                        }
                    }
                    Initialize?.Invoke( Config );
                    RunInstallProcess();
                }
                catch { Shutdown( 1 ); }
                return;
            }


            Wnd = new AlbumWindow();
            Wnd.Title = AppText.Text["display-name"]+" installer";
            Wnd.Width = 840;
            Wnd.Height = 640;
            Wnd.WindowStyle = WindowStyle.None;
            Wnd.ResizeMode = ResizeMode.NoResize;
            Wnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            //pos
            if (Config.Contains("pos"))
            {
                var p = Utils.ParsePosition( Config["pos"] );
                if (p != null)
                {
                    Wnd.WindowStartupLocation = WindowStartupLocation.Manual;
                    Wnd.Left = p.Item1;
                    Wnd.Top = p.Item2;
                }
            }
                        
            Wnd.Show();

            Wnd.Opened +=
                page => Statistics.Events.Record( "screen", new[]{ "name", page.StatsName ?? string.Empty } );

            AppText.LangChanged +=
                newLang => Statistics.Events.Record( "lang changed", new[] { "to", newLang } );

            EventsNode.Subscribe( "of-shown",
                slug =>  Statistics.Events.Record("offer shown", new[]{"slug", slug.ToString()}) );

            EventsNode.Subscribe( "of-accept",
                slug =>  Statistics.Events.Record("offer accept", new[]{"slug", slug.ToString()}) );

            EventsNode.Subscribe( "complete", arg => 
                Statistics.Events.Record("app inslalled") );

            EventsNode.Subscribe( "downloaded", arg =>
                Statistics.Events.Record("download distr") );

            EventsNode.Subscribe( "link", name => Statistics.Events.Record("link", new[]{"name", name.ToString()}) );

            EventsNode.Subscribe( "settings", opt =>
            {
                if (opt is Setting u)
                    Statistics.Events.Record( "settings", new[]{ u.Key, u.Value ? "on" : "off" } );
            } );

            if ( Config.Contains("install") )
            {
                Initialize?.Invoke( Config );
                Wnd.Open( new InstallPage() );
                return;
            }

            Wnd.Open( BeginPage );
        }

        private void RunInstallProcess()
        {
            Utils.ReadAP( Config );
            Utils.InitHttp();
            Statistics.LaunchEvent( Config, "mode", "silent" );
            var pr = new WorkProcess( Works );
            pr.Finish += () =>
            {
                Dispatcher.Invoke( new Action (() =>
                {
                    GlobalParams.SetInstallReport( Config.Mark("complete") );
                    if ( Config.Mark("complete") && Config.Contains("run") )
                        Utils.StartInstallApp( Config );
                    Shutdown();
                }) );
            };
            pr.Error += e =>
            {
                GlobalParams.SetInstallReport( Config.Mark("complete") );
                Dispatcher.Invoke( new Action(() => Shutdown( 1 )) );
                return true;
            };
            pr.Start( Config );
        }

        protected void Application_Exit( object sender, ExitEventArgs e )
        {
            Instance.Dispose();
            GlobalParams.PostProcess.Run( Config );

            if (Wnd != null)
            {
                var page = Wnd.CurrentPage;
                if ( page != null )
                    Statistics.Events.Record( "close", new[]{ "from", page.StatsName ?? "" } );
            }

            Statistics.Send();
        }

        private void NextAppStartup()
        {
            Application.Current.Dispatcher.BeginInvoke( new Action(MainWindowOnTop) );
        }

        private void MainWindowOnTop()
        {
            try
            {
                var wnd = Application.Current.MainWindow;
                if (wnd != null)
                {
                    if ( wnd.WindowState == WindowState.Minimized || wnd.Visibility != Visibility.Visible )
                    {
                        wnd.Show();
                        wnd.WindowState = WindowState.Normal;
                    }
                    wnd.Activate();
                }
            }
            catch (InvalidOperationException) { }
        }
    }
}
