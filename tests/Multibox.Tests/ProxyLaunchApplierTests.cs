using System.Diagnostics;
using Xunit;

namespace Multibox.Tests;

public class ProxyLaunchApplierTests
{
    private static readonly string[] ProxyKeys = ["ALL_PROXY", "HTTP_PROXY", "HTTPS_PROXY", "all_proxy", "http_proxy", "https_proxy"];

    [Fact]
    public void Apply_SetsEveryProxyVariable_InBothCases()
    {
        var startInfo = new ProcessStartInfo("game.exe");
        startInfo.Environment["HTTP_PROXY"] = "http://old:1";

        ProxyLaunchApplier.Apply(startInfo, "  socks5h://u:p@proxy.test:1080 ");

        foreach (var key in ProxyKeys)
            Assert.Equal("socks5h://u:p@proxy.test:1080", startInfo.Environment[key]);
        Assert.Equal("localhost,127.0.0.1", startInfo.Environment["NO_PROXY"]);
        Assert.Equal("localhost,127.0.0.1", startInfo.Environment["no_proxy"]);
    }

    [Fact]
    public void Apply_WithBlankUrl_RemovesInheritedProxyVariables()
    {
        var startInfo = new ProcessStartInfo("game.exe");
        foreach (var key in ProxyKeys.Append("NO_PROXY"))
            startInfo.Environment[key] = "inherited";

        ProxyLaunchApplier.Apply(startInfo, " ");

        foreach (var key in ProxyKeys.Append("NO_PROXY").Append("no_proxy"))
            Assert.False(startInfo.Environment.ContainsKey(key), key);
    }
}
