using Xunit;

namespace Multibox.Tests;

public class AppConfigTests
{
    public AppConfigTests() => TestSetup.DeleteConfig();

    [Fact]
    public void SaveAndLoad_KeepSettings_WithProxyPasswordsProtectedOnDisk()
    {
        var proxy = new ProxyProfile { Label = "p1", Host = "proxy.test", Port = 1080, Username = "user", Password = "s3cret-pass" };
        var config = new AppConfig
        {
            Language = "ru-RU",
            LicenseApiBaseUrl = "http://localhost:6000",
            Proxies = [proxy, new ProxyProfile { Label = "open" }],
            SlotProxies = [new SlotProxyBinding { Slot = 2, ProxyId = proxy.Id }],
        };

        config.Save();

        Assert.Equal("s3cret-pass", proxy.Password);
        Assert.DoesNotContain("s3cret-pass", File.ReadAllText(MultiboxPaths.DefaultConfigPath));
        var loaded = AppConfig.Load();
        Assert.Equal("ru-RU", loaded.Language);
        Assert.Equal("http://localhost:6000", loaded.LicenseApiBaseUrl);
        Assert.Equal("s3cret-pass", loaded.Proxies[0].Password);
        Assert.Equal("", loaded.Proxies[1].Password);
        Assert.Equal(proxy.Id, Assert.Single(loaded.SlotProxies).ProxyId);
    }

    [Fact]
    public void Load_WithoutFile_GivesDefaults()
    {
        var config = AppConfig.Load();
        Assert.Equal("system", config.Language);
        Assert.Empty(config.Proxies);
        Assert.False(string.IsNullOrWhiteSpace(config.LicenseApiBaseUrl));
    }

    [Fact]
    public void Load_DropsPasswordProtectedElsewhere()
    {
        var config = new AppConfig { Proxies = [new ProxyProfile { Host = "h", Port = 1, Username = "u", Password = "pw" }] };
        config.Save();
        var text = File.ReadAllText(MultiboxPaths.DefaultConfigPath);
        File.WriteAllText(MultiboxPaths.DefaultConfigPath, text.Replace("\"Password\": \"", "\"Password\": \"AAAA"));

        Assert.Equal("", AppConfig.Load().Proxies[0].Password);
    }
}
