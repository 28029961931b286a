using System;
using Core;
using Core.Installer;
using Utilities;
using Utilities.JSon;
using Xunit;

[Collection("global state")]
public class CoreRuleTests
{
    public CoreRuleTests() { Shared.Init(); }

    [Theory]
    [InlineData("120,-40", 120, -40)]
    [InlineData("12", null, null)]
    [InlineData("a,b", null, null)]
    public void ParsePosition(string text, int? x, int? y)
    {
        var p = Utils.ParsePosition(text);
        Assert.Equal(x, p?.Item1);
        Assert.Equal(y, p?.Item2);
    }

    [Fact]
    public void AddToConfigJsonObject_FlattensAndKeepsOrOverwrites()
    {
        var config = Shared.Config();
        config["urls.distr"] = "given";
        var json = Value.Parse("{\"distr\":\"new\",\"x\":{\"y\":\"1\",\"n\":null}}");
        Utils.AddToConfigJsonObject(json, "urls", config, false);
        Assert.Equal("given", config["urls.distr"]);
        Assert.Equal("1", config["urls.x.y"]);
        Assert.False(config.Contains("urls.x.n"));
        Utils.AddToConfigJsonObject(json, "urls", config, true);
        Assert.Equal("new", config["urls.distr"]);
    }

    [Fact]
    public void GetConfig_SkippedForSApAndAppliesReportingWithoutFetch()
    {
        var config = Shared.Config("/ap=s1");
        config["urls.config"] = "http://127.0.0.1:1/never";
        new GetConfigWork().Run(config);           // NoMIDEVIO: no request, no error

        config = Shared.Config("/skipremoteconfig", "/reportUrl=http://127.0.0.1:1/r");
        config["urls.config"] = "http://127.0.0.1:1/never";
        new GetConfigWork().Run(config);
        Assert.NotNull(GlobalParams.Report);
    }

    [Fact]
    public void GetConfig_EmbeddedDistrUrlSurvivesAFailedFetch()
    {
        var config = Shared.Config("/urls.distr=http://127.0.0.1:1/d.zip");
        config["urls.config"] = "http://127.0.0.1:1/never";
        new GetConfigWork().Run(config);
        Assert.Equal("http://127.0.0.1:1/d.zip", config["urls.distr"]);
    }

    [Fact]
    public void ReadAP_TakesThePreviousInstallsAp()
    {
        var config = Shared.Config();
        config["app-path"] = "DhiTest" + Guid.NewGuid().ToString("N");
        using (var key = Registry.CU.Create(new Properties(config).AppRegKey))
            key.SetValue("ap", "old");
        Utils.ReadAP(config);
        Assert.Equal("old", config["ap"]);
        config["ap"] = "cmd";
        Utils.ReadAP(config);
        Assert.Equal("cmd", config["ap"]);
        Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(new Properties(config).AppRegKey);
    }

    [Fact]
    public void WorkProcess_ProgressIsWeightedByVolume()
    {
        var unit = new Progressing();
        var progress = new System.Collections.Generic.List<double>();
        var pr = new WorkProcess(new[] { new ProcessUnit(new ActionUnit(c => { }), 1), new ProcessUnit(unit, 3) });
        pr.Progress += p => progress.Add(p);
        pr.Run(Shared.Config());
        Assert.Equal(new[] { 0.25, 0.625, 1.0 }, progress);
    }

    class Progressing : IWorkUnit, IProgressUnit
    {
        public event Action<double> ProgressChanged;
        public void Run(Configuration config) => ProgressChanged(0.5);
    }
}
