/*
 * Runs the installer application. Application_Startup merges command-line arguments into the
 * static Config and then takes one of three paths: unpack an embedded distribution and exit, run
 * the install works silently without a window, or open the installer window on the begin page or
 * directly on InstallPage. CompletePage ends the visual flow and hands the completion work to
 * GlobalParams.PostProcess, and Application_Exit runs that work before sending statistics. A
 * SingleInstance guard decides whether this process continues past startup.
 */
using Utilities;
using Core;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Globalization;

namespace InstallerCore {
	public partial class CompletePage: Album.Page {
		private bool Finished;
		private readonly ICompletion Completion = InstallApp.Completion;

		public CompletePage() {
			InitializeComponent();
		}

		public override void OnStart() {
			// Completion must be initialized before IsActive is read below, because IsActive
			// depends on the page that Initialize creates.
			Completion.Initialize(InstallApp.Config);
			header.Wnd = Wnd;
			name.Text = AppText.Text["display-name"];
			info.Text = AppText.Text["complete-info"];
			completeButtonTitle.Text = AppText.Text["but.complete"];
			completeButtonDesc.Text = AppText.Text["but.complete2"];
			completeButtonDesc.Visibility = Completion.IsActive ? Visibility.Visible : Visibility.Collapsed;
		}

		public override bool OnClosed() {
			// The quit warning appears only when offers are active and the complete button has not
			// been pressed.
			return Finished || !Completion.IsActive || Dialog.Warning(Wnd, AppText.Text["msg.quit"]);
		}

		private void CompleteButton_Click(object sender, RoutedEventArgs e) {
			// Stores the position as whole numbers. For example, Left 120.6 and Top 80 give
			// "121,80".
			InstallApp.Config["pos"] = string.Format("{0:0},{1:0}", Wnd.Left, Wnd.Top);
			// The work is only queued here; Application_Exit runs PostProcess.
			GlobalParams.PostProcess.Add(Completion.Work);
			Finished = true;
			Album.Page nextPage = Completion.Page;
			if (nextPage == null) {
				Wnd.Close();
			}
			else {
				Wnd.Open(nextPage);
			}
		}
	}

	public class InstallApp: Application {
		private readonly SingleInstance Instance;

		protected Album.AlbumWindow Wnd;
		protected Album.Page BeginPage;
		private readonly IEnumerable<ProcessUnit> Works;
		protected Action<Configuration> Initialize;

		public static Configuration Config { get; protected set; }
		public static IAppInstance AppInstance { get; set; } = null;
		public static ICompletion Completion { get; protected set; } = new CompletionWithStartApp();

		protected InstallApp(string instanceName, IEnumerable<ProcessUnit> works) {
			Instance = new SingleInstance(instanceName);
			Works = works;
		}

		protected void Application_Startup(object sender, StartupEventArgs e) {
			Config.Merge(Args.GetDict(e.Args), true);
			Statistics.Initialize(Config);
			// Unpack mode exits with 0 only when inside-distr is set and unpacking succeeds. A
			// SystemException or a false result exits with 1.
			if (Config.Contains("unpack") && Config["unpack"].Length > 0) {
				int exitCode = 1;
				try {
					if (Config.Contains("inside-distr") && Utils.UnpackFromResources(Config["inside-distr"], Config["unpack"])) {
						exitCode = 0;
					}
				}
				catch (SystemException) { }
				Shutdown(exitCode);
			}
			else if (!Instance.Startup(NextAppStartup)) {
				Shutdown();
			}
			else {
				string[] langs = (this.FindResource("supportedLangs") as Lang[]).Select(l => l.Code).ToArray();
				AppText.Init("Installer.Texts.{0}.txt", langs);
				// Without a lang key, the first two letters of the UI culture name are used, e.g.
				// "de-DE" gives "de". Both keys then record the language AppText actually
				// selected.
				AppText.SetLang(Config.Contains("lang") ? Config["lang"] : CultureInfo.CurrentUICulture.Name.Substring(0, 2));
				Config["lang"] = AppText.CurrentLang;
				Config["initlang"] = AppText.CurrentLang;
				InstallPage.Config = Config;
				InstallPage.Works = Works;
				if (Config.Contains("silent")) {
					// Silent mode opens no window, so shutdown must be explicit. The catch below
					// and the install process handlers call Shutdown.
					ShutdownMode = ShutdownMode.OnExplicitShutdown;
					try {
						// A running copy of the app is stopped before installing.
						if (AppInstance?.IsRunning == true) {
							AppInstance.Stop();
						}
						Initialize?.Invoke(Config);
						RunInstallProcess();
					}
					catch {
						Shutdown(1);
					}
				}
				else {
					Wnd = new Album.AlbumWindow();
					Wnd.Title = AppText.Text["display-name"] + " installer";
					Wnd.Width = 840;
					Wnd.Height = 640;
					Wnd.WindowStyle = WindowStyle.None;
					Wnd.ResizeMode = ResizeMode.NoResize;
					Wnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
					if (Config.Contains("pos")) {
						Tuple<int, int> pos = Utils.ParsePosition(Config["pos"]);
						if (pos != null) {
							Wnd.WindowStartupLocation = WindowStartupLocation.Manual;
							Wnd.Left = pos.Item1;
							Wnd.Top = pos.Item2;
						}
					}
					Wnd.Show();
					// The handlers below turn screen changes, language changes and EventsNode
					// messages into statistics events.
					Wnd.Opened += (Album.Page page) => Statistics.Events.Record("screen", new string[] { "name", page.StatsName ?? string.Empty });
					AppText.LangChanged += (string newLang) => Statistics.Events.Record("lang changed", new string[] { "to", newLang });
					EventsNode.Subscribe("of-shown", (object slug) => Statistics.Events.Record("offer shown", new string[] { "slug", slug.ToString() }));
					EventsNode.Subscribe("of-accept", (object slug) => Statistics.Events.Record("offer accept", new string[] { "slug", slug.ToString() }));
					EventsNode.Subscribe("complete", (object arg) => Statistics.Events.Record("app inslalled"));
					EventsNode.Subscribe("downloaded", (object arg) => Statistics.Events.Record("download distr"));
					EventsNode.Subscribe("link", (object name) => Statistics.Events.Record("link", new string[] { "name", name.ToString() }));
					EventsNode.Subscribe("settings", (object opt) => {
						if (opt is KeyValuePair<string, bool>) {
							var kvp = (KeyValuePair<string, bool>)opt;
							Statistics.Events.Record("settings", new string[] { kvp.Key, kvp.Value ? "on" : "off" });
						}
					});
					// With the install key set, the begin page is skipped and installation starts
					// at once.
					if (Config.Contains("install")) {
						Initialize?.Invoke(Config);
						Wnd.Open(new InstallPage());
					}
					else {
						Wnd.Open(BeginPage);
					}
				}
			}
		}

		private void RunInstallProcess() {
			Utils.ReadAP(Config);
			Statistics.LaunchEvent(Config, new string[] { "mode", "silent" });
			Utils.InitHttp();
			WorkProcess installProcess = new WorkProcess(Works);
			// Finish is handled through Dispatcher.Invoke, so the report, the app start and
			// Shutdown run on the UI thread. The app starts only when the complete mark is set and
			// a run key is present.
			installProcess.Finish += () => Dispatcher.Invoke(() => {
				GlobalParams.SetInstallReport(Config.Mark("complete"));
				if (Config.Mark("complete") && Config.Contains("run")) {
					Utils.StartInstallApp(Config);
				}
				Shutdown();
			});
			installProcess.Error += (Exception e) => {
				// Errors record the install report with the current complete mark and exit with
				// code 1.
				GlobalParams.SetInstallReport(Config.Mark("complete"));
				Dispatcher.Invoke(() => Shutdown(1));
				return true;
			};
			installProcess.Start(Config);
		}

		protected void Application_Exit(object sender, ExitEventArgs e) {
			Instance.Dispose();
			// PostProcess runs after the single-instance guard is disposed and before statistics
			// are sent, so works queued by CompletePage run at this point.
			GlobalParams.PostProcess.Run(Config);
			if (Wnd != null) {
				Album.Page page = Wnd.CurrentPage;
				if (page != null) {
					Statistics.Events.Record("close", new string[] { "from", page.StatsName ?? "" });
				}
			}
			Statistics.Send();
		}

		private void NextAppStartup() {
			Application.Current.Dispatcher.BeginInvoke(new Action(MainWindowOnTop));
		}

		private void MainWindowOnTop() {
			try {
				Window mainWindow = Application.Current.MainWindow;
				if (mainWindow != null) {
					// A minimized or hidden window is shown and restored before activation. An
					// InvalidOperationException from the window is ignored.
					if (mainWindow.WindowState == WindowState.Minimized || mainWindow.Visibility != Visibility.Visible) {
						mainWindow.Show();
						mainWindow.WindowState = WindowState.Normal;
					}
					mainWindow.Activate();
				}
			}
			catch (InvalidOperationException) {}
		}
	}
}
