using System.Globalization;
using System.Text.Json;
using Multibox.App.Helpers;
using Multibox.App.Models;
using Xunit;

namespace Multibox.Tests;

/// <summary>The app's UI-free files, compiled here by link with the string tables.</summary>
public class AppTextTests : IDisposable
{
    private readonly CultureInfo _uiCulture = CultureInfo.CurrentUICulture;

    public void Dispose()
    {
        CultureInfo.CurrentUICulture = _uiCulture;
        Loc.SetCulture(LanguageHelper.English);
    }

    [Theory]
    [InlineData("EN-us", "ru-RU", "en-US")]
    [InlineData("ru-ru", "en-US", "ru-RU")]
    [InlineData("system", "ru-RU", "ru-RU")]
    [InlineData(null, "de-DE", "en-US")]
    [InlineData("fr-FR", "ru", "ru-RU")]
    public void ResolveCulture_PrefersExactChoice_ElseFollowsSystem(string? preference, string systemCulture, string expected)
    {
        CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo(systemCulture);
        Assert.Equal(expected, LanguageHelper.ResolveCulture(preference));
    }

    [Fact]
    public void ApplyFromConfig_SwitchesLanguage_AndFormatFillsArguments()
    {
        LanguageHelper.ApplyFromConfig(new AppConfig { Language = "ru-RU" });
        Assert.Equal("Активировать", Loc.Get("License.Activate"));
        Assert.Equal("Исполняемый файл игры должен называться PathOfExile.exe.", Loc.Format("Dialog.FirstRun.Error.WrongExecutableName", "PathOfExile.exe"));

        LanguageHelper.ApplyFromConfig(new AppConfig { Language = "en-US" });
        Assert.Equal("Activate", Loc.Get("License.Activate"));
        Assert.Equal("Unknown.Key", Loc.Get("Unknown.Key"));
    }

    [Fact]
    public void StringTables_HoldTheSameKeys()
    {
        static HashSet<string> Keys(string culture) =>
            JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Strings", culture + ".json")))!.Keys.ToHashSet();

        Assert.Equal(Keys("en-US").Order(), Keys("ru-RU").Order());
    }

    [Fact]
    public void ProxyRow_SyncsFromProfile_InTheChosenLanguage()
    {
        var profile = new ProxyProfile { Label = "p", Host = "proxy.test", Port = 1080, Username = "u" };
        var row = new ProxyProfileRow { Profile = profile };
        var changed = new List<string?>();
        row.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        row.SyncFromProfile();
        Assert.Equal(("p", "proxy.test:1080 (u)", "Socks5h", "with login", "Not tested"), (row.Label, row.Endpoint, row.Scheme, row.Auth, row.ProbeResult));
        Assert.Equal(["Label", "Endpoint", "Scheme", "AuthSeparator", "Auth", "ProbeResult", "ProbeDetail"], changed);

        Loc.SetCulture(LanguageHelper.Russian);
        profile.Username = "";
        profile.ApplyProbeResult(ProxyProbeResult.Fail("Unreachable · 5ms", "refused"));
        changed.Clear();
        row.SyncFromProfile();
        Assert.Equal(("без логина", "Unreachable · 5ms", false), (row.Auth, row.ProbeResult, row.ProbeOk));
        Assert.Equal(["Endpoint", "Auth", "ProbeOk", "ProbeResult", "ProbeDetail"], changed);
        Assert.Equal("Не проверен", ProxyProfileRow.FormatProbeSummary("  "));
    }

    [Fact]
    public async Task Updates_OutsideAnInstalledApp_RunNoCheck_AndApplyNothing()
    {
        // As App does at launch, before any update call.
        Velopack.VelopackApp.Build().Run();
        var result = await UpdateHelper.CheckForUpdateAsync("http://localhost:9/feed");

        Assert.False(result.CheckSucceeded);
        Assert.Null(result.Message);
        Assert.False(result.UpdateAvailable);
        Assert.False(UpdateHelper.IsUpdateAvailable);
        Assert.False(await UpdateHelper.DownloadAndApplyAsync("http://localhost:9/feed"));
    }
}
