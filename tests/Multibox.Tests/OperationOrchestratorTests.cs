using Xunit;

namespace Multibox.Tests;

public class OperationOrchestratorTests
{
    [Fact]
    public async Task RunAsync_IsBusyOnlyInside_AndRaisesChangedOnEnterAndLeave()
    {
        var orchestrator = new OperationOrchestrator();
        var states = new List<bool>();
        orchestrator.Changed += () => states.Add(orchestrator.IsBusy);
        var busyInside = false;

        await orchestrator.RunAsync(async () =>
        {
            await Task.Yield();
            busyInside = orchestrator.IsBusy;
        });

        Assert.True(busyInside);
        Assert.False(orchestrator.IsBusy);
        Assert.Equal([true, false], states);
    }

    [Fact]
    public async Task RunAsync_EndsIdle_WhenTheOperationThrows()
    {
        var orchestrator = new OperationOrchestrator();
        var changes = 0;
        orchestrator.Changed += () => changes++;

        await Assert.ThrowsAsync<InvalidOperationException>(() => orchestrator.RunAsync(() => throw new InvalidOperationException()));

        Assert.False(orchestrator.IsBusy);
        Assert.Equal(2, changes);
    }
}
