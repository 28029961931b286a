namespace Core.Installer
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using Utilities;

    /// <summary>
    /// Стандартная страница установки, показываемая до завершения работы заданий
    /// </summary>
    public partial class InstallPage : AlbumPage
    {
        public static readonly DependencyProperty ProgressProperty =
            DependencyProperty.Register( "Progress", typeof(double), typeof(InstallPage) );

        public double Progress
        {
            get { return (double)GetValue( ProgressProperty ); }
            set { SetValue( ProgressProperty, value ); }
        }
        
        private bool CanExit;

        private readonly List<string> Options = new List<string>();

        /// <summary>
        /// Конфигурация установки
        /// </summary>
        public static Configuration Config { get; set; }

        /// <summary>
        /// Последовательность задач установки
        /// </summary>
        public static IEnumerable<ProcessUnit> Works { get; set; }

        public InstallPage()
        {
            InitializeComponent();
        }

        /// <param name="options">ключи конфигурации, которые должны передаваться при перезапуске с правами администратора</param>
        public InstallPage( IEnumerable<string> options )
        {
            Options.AddRange(options);
            InitializeComponent();
        }

        /// <summary>
        /// Запуск страницы, вызывается сразу после Wnd.Open( AlbumPage this )
        /// </summary>
        public override void OnStart()
        {
            header.Wnd = Wnd;
            header.DisplayName = AppText.Text[ "display-name" ];
            header.Thesis = AppText.Text[ "thesis" ];
            installTitle.Text = AppText.Text[ "installation" ];
            progressTitle.Text = AppText.Text[ "progress" ];
            info.Text = string.Format( AppText.Text[ "install-info" ], AppText.Text[ "display-name" ] );

            if (Config.Contains("dir.default") && Config["dir.default"] != Config["dir.install"])
                Statistics.Events.Record( "settings", new[]{ "dir change", "" } );

            // restart as admin if need
            if ( !Config.Mark("noadmin") || Utils.NeedAdminAccess( Config["dir.install"] ) )
            {
                bool asAdmin = Utils.CheckAdminRole();
                Config.SetMark("asadmin", asAdmin);
                if ( !asAdmin ) // restart
                {
                    RestartAsAdmin();
                    return;
                }
            }

            Utils.ReadAP( Config );
            Utils.InitHttp();

            if ( Config.Contains("install") )
                Statistics.LaunchEvent( Config, "mode", "install" );
            else
                Statistics.LaunchEvent( Config );

            var pr = new WorkProcess( Works );
            pr.Progress += Process_Progress;
            pr.Message += Process_Message;
            pr.Finish += Process_Finish;
            pr.Error += Process_Error;
            pr.Start( Config );
        }

        public override bool OnClosed() { return CanExit; }

        private void RestartAsAdmin()
        {
            Args cmdParams = new Args();
            cmdParams.AppendKey("install");
            cmdParams.Append( "pos", string.Format("{0:0},{1:0}", Wnd.Left, Wnd.Top) );
            
            cmdParams.Append( Config, "lang" );
            cmdParams.Append( Config, "framework" );
            cmdParams.Append( Config, "dir.install" );

            foreach (string key in Options)
                cmdParams.Append( Config, key );

            string app = Assembly.GetExecutingAssembly().Location;
            CanExit = true;
            Wnd.Close();

            try
            {
                Utils.ExecuteAsAdmin( app, cmdParams.ToString(), string.Empty );
            }
            catch
            {
            }
        }
        
        private void Process_Progress( double pr )
        {
            Dispatcher.BeginInvoke( new Action( () => {
                    Progress = pr;
                    progressBar.Value = progressBar.Maximum * pr;
                } ) );
        }

        private void Process_Message( string message )
        {
            Dispatcher.BeginInvoke( new Action(() => msgText.Text = message) );
        }

        private void Process_Finish()
        {
            AddInstallReport();
            
            Dispatcher.Invoke( new Action(() => Wnd.Open( new CompletePage() ) ) );
        }

        private bool Process_Error( Exception e )
        {
            AddInstallReport();
            bool exit = true;
            Dispatcher.Invoke( new Action(() =>
            {
                string header = string.Empty;
                string message = e.Message;
                if (e is WorkException err)
                    header = err.Header;
                Dialog.Error( Wnd, message, header );
                if (exit)
                {
                    CanExit = true;
                    Wnd.Close();
                }
            } ));
            return exit;
        }

        private void AddInstallReport()
        {
            GlobalParams.SetInstallReport( Config.Mark("complete") );
        }
    }

    public class WorkException : Exception
    {
        public string Header { get; }

        public WorkException(string header, string message) : base( message )
        {
            Header = header;
        }
    }

}
