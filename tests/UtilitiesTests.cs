using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Utilities;
using Utilities.JSon;
using Xunit;
using WinReg = Microsoft.Win32.Registry;

public class UtilitiesTests
{
    static UtilitiesTests() { if (Http.Client == null) Http.Init("tests"); }

    // --- Configuration ---

    [Fact]
    public void Merge_OverwritesOnlyWhenAsked()
    {
        var c = new Configuration(new Dictionary<string, string> { ["a"] = "1" });
        c.Merge(new Dictionary<string, string> { ["a"] = "2", ["b"] = "new" }, false);
        Assert.Equal("1", c["a"]);
        Assert.Equal("new", c["b"]);
        c.Merge(new Dictionary<string, string> { ["a"] = "2" }, true);
        Assert.Equal("2", c["a"]);
        Assert.Equal("def", c.Get("none", "def"));
        Assert.Null(c["none"]);
    }

    [Theory]
    [InlineData("1", true)]
    [InlineData("0", false)]
    [InlineData("False", false)]
    [InlineData(null, false)]
    public void Mark_IsOnUnlessMissingZeroOrFalse(string value, bool on)
    {
        var c = new Configuration(new Dictionary<string, string>());
        if (value != null)
            c["f"] = value;
        Assert.Equal(on, c.Mark("f"));
        c.SetMark("f", !on);
        Assert.Equal(!on, c.Mark("f"));
    }

    // --- Args ---

    [Fact]
    public void GetDict_ReadsValuesQuotesAndFlags()
    {
        var d = Args.GetDict(new[] { "/dir=\"a dir\"", "/silent", "-lang=ru", "/k=a=b", "junk", "/" });
        Assert.Equal(4, d.Count);
        Assert.Equal("a dir", d["dir"]);
        Assert.Equal("", d["silent"]);
        Assert.Equal("ru", d["lang"]);
        Assert.Equal("a=b", d["k"]);
    }

    [Theory]
    [InlineData(@"C:\Program Files\App")]
    [InlineData(@"D:\")]
    public void Args_CommandLineRoundTrip(string dir)
    {
        var config = new Configuration(new Dictionary<string, string> { ["dir.install"] = dir, ["lang"] = "ru" });
        var args = new Args();
        args.AppendKey("install");
        args.Append("pos", "10,20");
        args.Append(config, "dir.install");
        args.Append(config, "lang");
        args.Append(config, "missing");
        var d = Args.GetDict(SplitCommandLine(args.ToString()));
        Assert.Equal(new Dictionary<string, string> { ["install"] = "", ["pos"] = "10,20", ["dir.install"] = dir, ["lang"] = "ru" }, d);
    }

    /// <summary>Splits like the Windows startup code (CommandLineToArgvW) does for e.Args.</summary>
    static string[] SplitCommandLine(string line)
    {
        var list = new List<string>();
        var cur = new StringBuilder();
        bool quoted = false, any = false;
        for (int i = 0; i < line.Length; i++)
        {
            int slashes = 0;
            while (i < line.Length && line[i] == '\\') { slashes++; i++; }
            if (i < line.Length && line[i] == '"')
            {
                cur.Append('\\', slashes / 2);
                if (slashes % 2 == 1) cur.Append('"'); else quoted = !quoted;
                any = true;
                continue;
            }
            cur.Append('\\', slashes);
            if (i == line.Length) break;
            if (line[i] == ' ' && !quoted)
            {
                if (any || cur.Length > 0) list.Add(cur.ToString());
                cur.Clear(); any = false;
            }
            else cur.Append(line[i]);
        }
        if (any || cur.Length > 0) list.Add(cur.ToString());
        return list.ToArray();
    }

    // --- JSON ---

    [Fact]
    public void Json_ParseAndWriteRoundTrip()
    {
        const string text = " { \"list\" : [ 1, -2.5, 3000000000, true, false, null, \"q\\\"b\\\\s\\/\\n\\t\\u00e9\", {\"o\":{\"p\":[]}} ] } ";
        const string written = "{\"list\":[1,-2.5,3000000000,true,false,null,\"q\\\"b\\\\s\\/\\n\\té\",{\"o\":{\"p\":[]}}]}";
        var old = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("ru-RU");   // decimal comma
        try
        {
            var list = Value.Parse(text).Obj["list"].Array;
            Assert.Equal(8, list.Count);
            Assert.Equal(1L, list[0].Int64);
            Assert.Equal(-2.5, list[1].Double);
            Assert.Equal(3000000000d, list[2].Double);
            Assert.True(list[3].Bool);
            Assert.False(list[4].Bool);
            Assert.True(list[5].IsNull);
            Assert.Equal("q\"b\\s/\n\té", list[6].String);
            Assert.Empty(list[7].Obj["o"].Obj["p"].Array);
            Assert.Equal(written, Value.Parse(text).ToString());
            Assert.Equal(written, Value.Parse(written).ToString());
            var two = Value.Parse("{\"a\":1,\"b\":[2]}").Obj;
            Assert.Equal(1L, two["a"].Int64);
            Assert.Equal(2L, two["b"].Array[0].Int64);

            var minus = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            minus.NumberFormat.NegativeSign = "\u2212";   // a culture's own minus sign
            CultureInfo.CurrentCulture = minus;
            const string exact = "[-0.30000000000000004,-7,\"a\\u0001b\"]";
            var parsed = Value.Parse(exact);
            Assert.Equal(-7L, parsed.Array[1].Int64);
            Assert.Equal(exact, parsed.ToString());
        }
        finally { CultureInfo.CurrentCulture = old; }
    }

    [Theory]
    [InlineData("[1,]")]
    [InlineData("{\"a\" 1}")]
    [InlineData("[")]
    [InlineData("\"\\x\"")]
    public void Json_BadTextThrowsFormatException(string text)
    {
        Assert.Throws<FormatException>(() => Value.Parse(text));
    }

    // --- Http / downloads ---

    class Progress : IReadProgress
    {
        public long? ContentLength { get; set; }
        public long Total;
        public int Calls;
        public Task ReadedAsync(int bytes) { Total += bytes; Calls++; return Http.CompletedTask; }
    }

    static string NewDir() => Path.Combine(Path.GetTempPath(), "ut-" + Guid.NewGuid().ToString("N"));

    [Fact]
    public async Task Download_WritesFileAndReportsProgress()
    {
        var body = new byte[100000];
        new Random(1).NextBytes(body);
        var dir = NewDir();
        try
        {
            using (var server = new TestServer(req => TestServer.Answer(body)))
            {
                var progress = new Progress();
                var path = await Http.DownloadFileAsync(new Uri(server.Url + "file"), dir, "default.bin", progress);
                Assert.Equal(Path.Combine(dir, "default.bin"), path);
                Assert.Equal(body, File.ReadAllBytes(path));
                Assert.Equal(body.Length, progress.ContentLength);
                Assert.Equal(body.Length, progress.Total);
                Assert.True(progress.Calls > 1);
                Assert.Equal("/file", server.Next().Url.AbsolutePath);
            }
        }
        finally { if (Directory.Exists(dir)) Directory.Delete(dir, true); }
    }

    [Theory]
    [InlineData(404, false)]
    [InlineData(204, true)]
    public async Task Download_FailureStatusThrowsResponseException(int status, bool getSucceeds)
    {
        var dir = NewDir();
        using (var server = new TestServer(req => TestServer.Answer("", "text/plain", status)))
        {
            var url = new Uri(server.Url);
            var e = await Assert.ThrowsAsync<ResponseException>(() => Http.DownloadFileAsync(url, dir, "x.bin", new Progress()));
            Assert.Equal(status, e.Code);
            Assert.Equal(url, e.Url);
            Assert.False(File.Exists(Path.Combine(dir, "x.bin")));
            Assert.Equal(getSucceeds, await Http.SendGetAsync(url));
        }
    }

    [Fact]
    public async Task NoServer_ThrowsRequestException()
    {
        string url;
        using (var server = new TestServer(req => TestServer.Answer("")))
            url = server.Url;
        var e = await Assert.ThrowsAsync<RequestException>(() => Http.GetStringAsync(new Uri(url)));
        Assert.Equal("GET", e.Method);
    }

    [Theory]
    [InlineData("\"setup.exe\"", null, "setup.exe")]
    [InlineData("plain.exe", "star.exe", "star.exe")]
    [InlineData(null, null, null)]
    public void FileNameFromHeaders(string name, string star, string expected)
    {
        var res = new HttpResponseMessage { Content = new ByteArrayContent(new byte[0]) };
        if (name != null || star != null)
            res.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = name, FileNameStar = star };
        Assert.Equal(expected, Http.GetFileNameFromHeaders(res));
    }

    [Fact]
    public void AddQuery_AppendsPairsToExistingQuery()
    {
        Assert.Equal("http://127.0.0.1/p?x=1&a=1&b=", new Uri("http://127.0.0.1/p?x=1").AddQuery("a", "1", "b").AbsoluteUri);
        Assert.Equal("http://127.0.0.1/p?a=1", new Uri("http://127.0.0.1/p").AddQuery("a", "1").AbsoluteUri);
        Assert.Equal("http://127.0.0.1/p?q=a%26b%3Dc%23d", new Uri("http://127.0.0.1/p").AddQuery("q", "a&b=c#d").AbsoluteUri);
    }

    // --- TextManager ---

    [Theory]
    [InlineData("en", "Install")]
    [InlineData("ru", "Установить")]
    public void Texts_LoadLanguageAndFallBackToKey(string lang, string install)
    {
        var t = new TextManager("Installer.Texts.{0}.txt", "en");
        t.Load(lang);
        Assert.Equal(lang, t.Lang);
        Assert.Equal(install, t["but.install"]);
        Assert.Equal("no.such.key", t["no.such.key"]);
        Assert.Equal("# AlteTro installer texts: key", t["# AlteTro installer texts: key"]);   // comment line skipped
    }

    [Fact]
    public void Texts_MissingLanguageThrowsAndKeepsTexts()
    {
        var t = new TextManager("Installer.Texts.{0}.txt", "en");
        t.Load("en");
        Assert.Throws<FileNotFoundException>(() => t.Load("xx"));
        Assert.Equal("en", t.Lang);
        Assert.Equal("Install", t["but.install"]);
    }

    // --- Registry ---

    [Fact]
    public void Uninstall_WritesEntryValues()
    {
        var name = "DriverHubTest" + Guid.NewGuid().ToString("N");
        var path = Utilities.Registry.Uninstall.Root + "\\" + name;
        try
        {
            new Utilities.Registry.Uninstall { Uninstaller = @"C:\App\uninst.exe", Publisher = "Pub", Version = "1.2" }.Write(name);
            using (var key = WinReg.CurrentUser.OpenSubKey(path))
            {
                Assert.Equal("\"C:\\App\\uninst.exe\"", key.GetValue("UninstallString"));
                Assert.Equal(name, key.GetValue("DisplayName"));
                Assert.Equal("Pub", key.GetValue("Publisher"));
                Assert.Equal("1.2", key.GetValue("DisplayVersion"));
                Assert.Equal("", key.GetValue("HelpLink"));
                Assert.Equal(1, key.GetValue("NoModify"));
                Assert.Equal(Microsoft.Win32.RegistryValueKind.DWord, key.GetValueKind("NoRepair"));
            }
        }
        finally { WinReg.CurrentUser.DeleteSubKeyTree(path, false); }
    }

    // --- Shortcut ---

    [Theory]
    [InlineData("Run it", @"C:\App")]
    [InlineData(null, null)]
    public void Shortcut_WritesShellLinkFormat(string description, string workDir)
    {
        var file = Path.GetTempFileName();
        try
        {
            new Shortcut { Link = @"C:\App\app.exe", Description = description, WorkDir = workDir }.Create(file);
            var b = File.ReadAllBytes(file);
            Assert.Equal(0x4C, BitConverter.ToInt32(b, 0));
            Assert.Equal(new Guid("00021401-0000-0000-C000-000000000046"), new Guid(b.Skip(4).Take(16).ToArray()));
            Assert.Equal(0x82 | (description != null ? 0x04 : 0) | (workDir != null ? 0x10 : 0), BitConverter.ToInt32(b, 20));
            int pathAt = 76 + BitConverter.ToInt32(b, 76 + 16);
            Assert.Equal(@"C:\App\app.exe", Encoding.ASCII.GetString(b, pathAt, Array.IndexOf(b, (byte)0, pathAt) - pathAt));
            int pos = 76 + BitConverter.ToInt32(b, 76);
            foreach (var s in new[] { description, workDir }.Where(s => s != null))
            {
                int n = BitConverter.ToUInt16(b, pos);
                Assert.Equal(s, Encoding.Unicode.GetString(b, pos + 2, n * 2));
                pos += 2 + n * 2;
            }
            Assert.Equal(0, BitConverter.ToInt32(b, pos));
            Assert.Equal(b.Length, pos + 4);
        }
        finally { File.Delete(file); }
    }
}
