using Xunit;

namespace Multibox.Tests;

public class ProxyProfileTests
{
    [Fact]
    public void EditedProfile_IsNormalized_AndBuildsItsUrl()
    {
        var profile = new ProxyProfile { Id = " ", Label = "  ", Host = " proxy.test ", Port = 70000, Username = " a@b ", Password = " p:w/ " };

        profile.Normalize();

        Assert.Matches("^[0-9a-f]{32}$", profile.Id);
        Assert.Equal("proxy.test:65535", profile.Label);
        Assert.Equal(65535, profile.Port);
        Assert.Equal("socks5h://a%40b:p%3Aw%2F@proxy.test:65535", profile.BuildUrl());
        Assert.Equal("proxy.test:65535 (a@b)", profile.DisplayLabel());
    }

    [Fact]
    public void Normalize_CutsProbeTextAtBackslash_AndLabelsHostlessProfile()
    {
        var profile = new ProxyProfile { LastProbeSummary = " Timeout \\ at X ", LastProbeDetail = new string('d', 300), Port = -5 };

        profile.Normalize();

        Assert.Equal("Timeout", profile.StoredProbeSummary);
        Assert.Equal(240, profile.StoredProbeDetail.Length);
        Assert.Equal("Proxy", profile.Label);
        Assert.Equal(0, profile.Port);
        Assert.False(profile.HasEndpoint);
    }

    [Fact]
    public void BuildUrlAndDisplayLabel_FollowSchemeAndLogin()
    {
        var http = new ProxyProfile { Scheme = ProxyScheme.Http, Host = "h", Port = 8080 };
        Assert.Equal("http://h:8080", http.BuildUrl());
        Assert.Equal("h:8080", http.DisplayLabel());
        Assert.Equal("socks5://:pw@h:1", new ProxyProfile { Scheme = ProxyScheme.Socks5, Host = "h", Port = 1, Password = "pw" }.BuildUrl());

        var noEndpoint = new ProxyProfile { Host = "h" };
        Assert.Equal("", noEndpoint.BuildUrl());
        Assert.Equal("Direct", noEndpoint.DisplayLabel());
    }

    [Fact]
    public void ApplyProbeResult_RecordsOutcome_AndSuccessClearsDetail()
    {
        var profile = ProxyProfile.CreateDefault();
        Assert.Equal(("New proxy", ProxyScheme.Socks5h, 1080), (profile.Label, profile.Scheme, profile.Port));

        profile.ApplyProbeResult(ProxyProbeResult.Fail("Unreachable", "refused"));
        Assert.Equal((false, "Unreachable", "refused"), (profile.LastProbeOk, profile.LastProbeSummary, profile.LastProbeDetail));

        profile.ApplyProbeResult(ProxyProbeResult.Ok("203.0.113.9", TimeSpan.FromMilliseconds(850)));
        Assert.Equal((true, "OK · 850ms · 203.0.113.9", ""), (profile.LastProbeOk, profile.LastProbeSummary, profile.LastProbeDetail));
        Assert.NotNull(profile.LastProbeUtc);
    }
}
