using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Core;
using Core.Installer;
using Installer;
using Utilities;
using Utilities.JSon;
using Xunit;

/// <summary>
/// One test a job of ../shared/JOBS.md, through the program's own classes as App joins them.
/// </summary>
[Collection("global state")]
public class JobTests
{
    static readonly byte[] MainExe = File.ReadAllBytes(typeof(Utils).Assembly.Location);

    public JobTests() { Shared.Init(); }

    [Fact]
    public void Start_MergesCommandLineAndLoadsTexts()
    {
        var config = Shared.Config("/lang=ru", "/dir.install=\"/tmp/a dir\"", "/silent");
        Assert.Equal("AlteTro", config["name"]);
        Assert.Equal("/tmp/a dir", config["dir.install"]);
        Assert.True(config.Contains("silent"));

        AppText.SetLang(config["lang"]);
        Assert.Equal("ru", AppText.CurrentLang);
        Assert.Equal("Установить", AppText.Text["but.install"]);
        AppText.SetLang("de");                 // not in App.xaml: stays
        Assert.Equal("ru", AppText.CurrentLang);
        AppText.SetLang("en");
        Assert.Equal("Install", AppText.Text["but.install"]);
    }

    [Fact]
    public void Start_SecondInstanceSignalsTheFirst()
    {
        string name = Guid.NewGuid().ToString("B");
        var raised = new ManualResetEventSlim();
        using (var first = new SingleInstance(name))
        using (var second = new SingleInstance(name))
        {
            Assert.True(first.Startup(() => raised.Set()));
            Assert.False(second.Startup(null));
            Assert.True(raised.Wait(5000));
        }
    }

    [Fact]
    public void Begin_InstallRulesDefineTheInstallDir()
    {
        var config = Shared.Config();
        InstallRules.Initialize(config);
        Assert.Equal(config["dir.default"], config["dir.install"]);
        Assert.EndsWith("AlteTro", config["dir.install"]);

        config = Shared.Config("/dir.install=/opt/x");
        InstallRules.Initialize(config);
        Assert.Equal("/opt/x", config["dir.install"]);
    }

    [Fact]
    public void Install_WorksGetConfigDownloadUnpackRegisterAndMakeShortcuts()
    {
        string dir = Shared.TempDir();
        byte[] distr = Shared.Zip(Tuple.Create("AlteTro.exe", MainExe), Tuple.Create("data/readme.txt", Encoding.UTF8.GetBytes("hi")));
        TestServer server = null;
        server = new TestServer(req => req.Url.AbsolutePath == "/config"
            ? TestServer.Answer("{\"application\":{\"urls\":{\"distr\":\"" + server.Url + "distr.zip\"}},\"mode\":\"full\",\"ap\":null}")
            : TestServer.Answer(distr));
        using (server)
        {
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
            var config = Shared.Config("/dir.install=" + dir, "/ap=test-ap", "/opt.menu=0");
            config["urls.config"] = server.Url + "config";
            var progress = new List<double>();
            var messages = new List<string>();
            Exception error = null;
            var pr = new WorkProcess(InstallRules.Works);
            pr.Progress += p => progress.Add(p);
            pr.Message += m => messages.Add(m);
            pr.Error += e => { error = e; return true; };
            pr.Run(config);

            Assert.Null(error);
            var get = server.Next();
            Assert.Equal("/config", get.Url.AbsolutePath);
            Assert.Contains("ap=test-ap", get.Url.Query);
            Assert.Contains("locale=en", get.Url.Query);
            Assert.Equal("full", config["mode"]);
            Assert.True(config.Mark("complete"));
            Assert.Equal("hi", File.ReadAllText(Path.Combine(dir, "data", "readme.txt")));
            Assert.Equal(1.0, progress.Last());
            Assert.Contains("Preparing...", messages);
            Assert.Contains(messages, m => m.StartsWith("Installing"));

            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\AlteTro"))
                Assert.Equal("test-ap", key.GetValue("ap"));
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Registry.Uninstall.Root + @"\AlteTro"))
                Assert.Equal("\"" + Path.Combine(dir, "AlteTroUninstaller.exe") + "\"", key.GetValue("UninstallString"));
            string link = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "AlteTro.lnk");
            Assert.Contains(Path.Combine(dir, "AlteTro.exe"), Encoding.ASCII.GetString(File.ReadAllBytes(link)));
            File.Delete(link);
        }
    }

    [Fact]
    public void Install_ErrorCarriesItsErrText()
    {
        using (var server = new TestServer(req => TestServer.Answer("no", "text/plain", 500)))
        {
            var config = Shared.Config("/dir.install=" + Shared.TempDir());
            config["urls.config"] = server.Url + "config";
            Exception error = null;
            var pr = new WorkProcess(InstallRules.Works);
            pr.Error += e => { error = e; return true; };
            pr.Run(config);
            var work = Assert.IsType<WorkException>(error);
            Assert.Equal("No connection to the server", work.Header);
            Assert.False(config.Mark("complete"));
        }
    }

    [Fact]
    public void Install_DownloadFailureAndBadArchive()
    {
        var answers = new Queue<Tuple<int, string, byte[]>>(new[] {
            TestServer.Answer("gone", "text/plain", 404), TestServer.Answer(Encoding.ASCII.GetBytes("not a zip")) });
        using (var server = new TestServer(req => answers.Dequeue()))
        {
            var config = Shared.Config("/dir.install=" + Shared.TempDir());
            config["urls.distr"] = server.Url + "distr.zip";
            var ex = Assert.Throws<WorkException>(() => new InstallWork().Run(config));
            Assert.Equal("Download error", ex.Header);
            ex = Assert.Throws<WorkException>(() => new InstallWork().Run(config));
            Assert.Equal("Installation error", ex.Header);
        }
    }

    [Fact]
    public void Completion_StartsTheInstalledApp()
    {
        string dir = Shared.TempDir();
        string marker = Path.Combine(dir, "started");
        File.WriteAllText(Path.Combine(dir, "AlteTro.exe"), "#!/bin/sh\necho $PWD > started\n");
        System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(dir, "AlteTro.exe")).WaitForExit();
        var config = Shared.Config("/dir.install=" + dir);

        // CompletionWithStartApp.Work, which CompletePage hands to the post-processing
        GlobalParams.PostProcess.Add(new StartInstallAppWork());
        GlobalParams.PostProcess.Run(config);

        for (int i = 0; i < 50 && !File.Exists(marker); i++)
            Thread.Sleep(100);
        Assert.Equal(dir, File.ReadAllText(marker).Trim());
    }

    [Fact]
    public async Task Offers_NeededOnesKeptChoicesReportedAcceptedInstalledAtExit()
    {
        string installed = Shared.TempDir();
        TestServer server = null;
        server = new TestServer(req => req.Url.AbsolutePath == "/offers"
            ? TestServer.Answer("{\"reportUrl\":\"" + server.Url + "offer-report\",\"offers\":[" +
                "{\"id\":7,\"slug\":\"cleaner\",\"tags\":[\"pc\"],\"textUrl\":\"" + server.Url + "text\",\"fileUrl\":\"" + server.Url + "cleaner.exe\"}," +
                "{\"id\":9,\"slug\":\"appsearch\",\"tags\":[\"pc\"],\"textUrl\":\"" + server.Url + "text\",\"fileUrl\":\"" + server.Url + "search.exe\"}," +
                "{\"id\":8,\"slug\":\"pdfstorm\",\"textUrl\":\"" + server.Url + "text\",\"fileUrl\":\"" + server.Url + "pdf.exe\",\"skipIfExists\":\"" + installed + "\"}]}")
            : TestServer.Answer(new byte[] { 0x4d, 0x5a }));
        using (server)
        {
            GlobalParams.DefineReport(server.Url + "report");
            var config = Shared.Config();
            var session = new InstallerOffers.Session(new Uri(server.Url + "offers"));
            await session.Initialize(config);
            Assert.Equal(2, session.Count);        // the last one is installed already

            // Next() hands the offer to its view (WPF); the session's current offer is set as Next sets it
            var offers = (Queue<Offer.Item>)typeof(InstallerOffers.Session).GetField("Offers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(session);
            typeof(InstallerOffers.Session).GetField("Current", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(session, offers.Dequeue());
            var accepted = new List<object>();
            EventsNode.Subscribe("of-accept", accepted.Add);   // as InstallApp records it
            session.SetChoice(true);
            Assert.Equal(new object[] { "cleaner" }, accepted);
            Assert.Throws<ArgumentNullException>(() => session.SetChoice(false));
            // Next (not run here: its UserControl is WPF's) skips an offer sharing an accepted one's tag
            var blocked = typeof(InstallerOffers.Session).GetMethod("CheckAcceptedTags", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.True((bool)blocked.Invoke(session, new object[] { offers.Peek().Tags }));
            session.Finish();
            GlobalParams.PostProcess.Run(config);

            var received = server.Requests.ToArray();
            var report = received.Last(r => r.Url.AbsolutePath == "/report");
            Assert.Equal(7L, Value.Parse(report.Body).Obj["offer:accepted"].Array.Single().Int64);
            Assert.Empty(Value.Parse(report.Body).Obj["offer:declined"].Array);
            Assert.Contains(received, r => r.Url.AbsolutePath == "/cleaner.exe");
            Assert.DoesNotContain(received, r => r.Url.AbsolutePath == "/pdf.exe" || r.Url.AbsolutePath == "/search.exe");
        }
    }

    [Fact]
    public void Statistics_EventsGoToScsaddrAtExit()
    {
        using (var server = new TestServer(req => TestServer.Answer("")))
        {
            var config = Shared.Config("/baggage=src=mail");
            config["scsaddr"] = server.Url;
            Statistics.Initialize(config);
            Statistics.Events.Record("screen", new[] { "name", "begin" });
            Statistics.Send();                     // before launch: nothing is sent
            Statistics.LaunchEvent(config, "mode", "install");
            Statistics.Send();
            var post = server.Next();
            Assert.Equal("POST", post.Method);
            Assert.Contains("screen", post.Body);
            Assert.Contains("launch", post.Body);
            Assert.Contains("AlteTro", post.Body);
            Assert.Null(server.Next(500));
        }
    }

    [Fact]
    public void Report_InstallResultIsPut()
    {
        using (var server = new TestServer(req => TestServer.Answer("")))
        {
            GlobalParams.DefineReport(server.Url + "report");
            GlobalParams.DefineReportOnce("http://127.0.0.1:1/other");   // the first stays
            GlobalParams.SetInstallReport(true);
            var put = server.Next();
            Assert.Equal("PUT", put.Method);
            Assert.Equal("{\"install\":true}", put.Body);
        }
    }

    [Fact]
    public void Silent_RunningAppIsStoppedThroughItsPipe()
    {
        string name = "dhi-" + Guid.NewGuid().ToString("N");
        string received = null;
        var app = Task.Run(() =>
        {
            while (received != "shutdown")
                using (var pipe = new NamedPipeServerStream(name, PipeDirection.In))
                {
                    pipe.WaitForConnection();
                    received = new StreamReader(pipe).ReadLine();
                }
        });
        var instance = new PipeAppInstance(name, "shutdown");
        Thread.Sleep(200);
        Assert.True(instance.IsRunning);
        Thread.Sleep(200);                     // the app listens again
        instance.Stop();
        Assert.True(app.Wait(5000));
        Assert.False(instance.IsRunning);
    }

    [Fact]
    public void Unpack_EmbeddedDistributiveAndArchiveRules()
    {
        string dir = Shared.TempDir();
        Assert.False(Utils.UnpackFromResources("no-such-distr.zip", dir));

        var zip = Shared.Zip(Tuple.Create("a.txt", new byte[] { 1 }), Tuple.Create("sub/b.txt", new byte[] { 2 }), Tuple.Create("skip.cfg", new byte[] { 3 }));
        var steps = new List<string>();
        Utils.Unpack(new MemoryStream(zip), dir, (c, t) => steps.Add(c + "/" + t), new[] { "skip.cfg" });
        Assert.Equal(new[] { "1/2", "2/2" }, steps);
        Assert.True(File.Exists(Path.Combine(dir, "sub", "b.txt")));
        Assert.False(File.Exists(Path.Combine(dir, "skip.cfg")));
        Assert.Throws<Utils.UnpackException>(() => Utils.Unpack(new MemoryStream(new byte[] { 1, 2, 3 }), dir, null, null));
    }

    [Fact]
    public void Quit_PostProcessRunsEveryWorkEvenAfterAFailure()
    {
        var done = new List<int>();
        var list = new WorkList();
        list.Add(new ActionUnit(c => { done.Add(1); throw new InvalidOperationException(); }));
        list.Add(new ActionUnit(c => done.Add(2)));
        list.Run(Shared.Config());
        Assert.Equal(new[] { 1, 2 }, done);
    }
}
