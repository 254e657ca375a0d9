using System.Net.Http;
using Multibox.Core.Helpers;
using Xunit;
using LicenseServer = Multibox.Stubs.LicenseServer.Program;

namespace Multibox.Tests;

public class LicenseClientTests
{
    [Fact]
    public async Task Activate_AgainstTheLicenceServerStandIn_IsRefused()
    {
        var probe = TestSetup.StartLoopbackListener();
        var baseUrl = $"http://127.0.0.1:{TestSetup.PortOf(probe)}/";
        probe.Stop();
        using var listener = LicenseServer.Start(baseUrl);
        var serving = LicenseServer.ServeAsync(listener);

        var result = await new LicenseClient(baseUrl).ActivateAsync("ABCD-EFGH-IJKL", LicenseClient.GetStableMachineId());
        listener.Stop();
        await serving;

        Assert.False(result.Success);
        Assert.Equal(LicenseServer.RefusalText, result.Error);
        Assert.Null(result.Token);
        Assert.Null(result.ValidUntil);
    }

    [Fact]
    public async Task Activate_WithUnreachableServer_ThrowsHttpRequestException()
    {
        var probe = TestSetup.StartLoopbackListener();
        var baseUrl = $"http://127.0.0.1:{TestSetup.PortOf(probe)}";
        probe.Stop();

        await Assert.ThrowsAsync<HttpRequestException>(() => new LicenseClient(baseUrl).ActivateAsync("ABCD-EFGH", "m"));
    }

    [Fact]
    public void MachineId_IsStable()
    {
        var id = LicenseClient.GetStableMachineId();
        Assert.False(string.IsNullOrWhiteSpace(id));
        Assert.Equal(id, LicenseClient.GetStableMachineId());
    }
}
