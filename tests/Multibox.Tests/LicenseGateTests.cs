using Xunit;

namespace Multibox.Tests;

public class LicenseGateTests
{
    public LicenseGateTests() => TestSetup.DeleteConfig();

    [Fact]
    public void StoredActivation_IsLicensed_AndSurvivesReload()
    {
        var config = new AppConfig();
        LicenseGate.StoreActivation(config, "token-123", DateTimeOffset.UtcNow.AddDays(30), "ABCD-****", "machine-1");

        var loaded = AppConfig.Load();
        Assert.True(LicenseGate.IsLicensed(loaded, out var reason), reason);
        Assert.DoesNotContain("token-123", File.ReadAllText(MultiboxPaths.DefaultConfigPath));
        Assert.Equal("token-123", LicenseGate.UnprotectToken(loaded));
        Assert.Equal("ABCD-****", loaded.LicenseKeyMasked);
        Assert.Equal("machine-1", loaded.LicenseMachineId);
    }

    public static TheoryData<string?, int?, int?, string> States => new()
    {
        { null, 10, -1, "missing" },
        { "x", -1, -1, "expired" },
        { "x", 10, -73, "stale" },
        { "x", 10, null, "never-validated" },
    };

    /// <summary>Days until expiry and hours since the last validation; null leaves them unset.</summary>
    [Theory]
    [MemberData(nameof(States))]
    public void IsLicensed_GivesEachReason(string? token, int? validDays, int? validatedHoursAgo, string expected)
    {
        var config = new AppConfig
        {
            LicenseTokenProtected = token,
            LicenseValidUntil = validDays is { } d ? DateTimeOffset.UtcNow.AddDays(d) : null,
            LicenseLastValidatedAt = validatedHoursAgo is { } h ? DateTimeOffset.UtcNow.AddHours(h) : null,
        };

        Assert.False(LicenseGate.IsLicensed(config, out var reason));
        Assert.Equal(expected, reason);
    }

    [Fact]
    public void Clear_RemovesTheLicence_AndSaves()
    {
        var config = new AppConfig();
        LicenseGate.StoreActivation(config, "token", DateTimeOffset.UtcNow.AddDays(1), "K***", "m");

        LicenseGate.Clear(config);

        var loaded = AppConfig.Load();
        Assert.False(LicenseGate.IsLicensed(loaded, out var reason));
        Assert.Equal("missing", reason);
        Assert.Null(loaded.LicenseValidUntil);
        Assert.Null(loaded.LicenseKeyMasked);
        Assert.Null(LicenseGate.UnprotectToken(loaded));
    }

    [Fact]
    public void UnprotectToken_GivesNull_ForDamagedToken()
    {
        var config = new AppConfig { LicenseTokenProtected = SecretProtector.Protect("token")[..^4] + "AAAA" };
        Assert.Null(LicenseGate.UnprotectToken(config));
        Assert.Null(LicenseGate.UnprotectToken(new AppConfig { LicenseTokenProtected = "not base64!" }));
    }
}
