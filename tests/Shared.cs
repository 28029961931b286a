using System;
using System.IO;
using System.IO.Compression;
using Core;
using Utilities;

/// <summary>
/// What the program sets up once at its start (InstallApp.Application_Startup): texts and HTTP.
/// </summary>
public static class Shared
{
    static Shared()
    {
        AppText.Init("Installer.Texts.{0}.txt", new[] { "ru", "en" });
        Utils.InitHttp();
    }

    /// <summary>Runs the one-time start above.</summary>
    public static void Init() { }

    /// <summary>The program's own config (AppConfig) with the given command line merged in.</summary>
    public static Configuration Config(params string[] args)
    {
        AppText.SetLang("en");
        var config = new Configuration(Installer.AppConfig.Config);
        config.Merge(Args.GetDict(args), true);
        return config;
    }

    public static string TempDir()
    {
        var dir = Path.Combine(Path.GetTempPath(), "dhi-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>A zip with the given (name, bytes) entries.</summary>
    public static byte[] Zip(params Tuple<string, byte[]>[] files)
    {
        using (var mem = new MemoryStream())
        {
            using (var zip = new ZipArchive(mem, ZipArchiveMode.Create, true))
                foreach (var f in files)
                    using (var s = zip.CreateEntry(f.Item1).Open())
                        s.Write(f.Item2, 0, f.Item2.Length);
            return mem.ToArray();
        }
    }
}
