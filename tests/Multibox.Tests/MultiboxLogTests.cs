using Xunit;

namespace Multibox.Tests;

public class MultiboxLogTests
{
    private static string LogPath => Path.Combine(MultiboxPaths.LogsDirectory, "multibox.log");

    [Fact]
    public void Diagnostic_GoesToTheBoundLog_AndItsFile()
    {
        var log = new MultiboxLog();
        string? added = null;
        log.LineAdded += line => added = line;
        MultiboxLog.Bind(log);

        MultiboxLog.Diagnostic("instance 1 started");

        Assert.EndsWith("  instance 1 started", Assert.Single(log.Snapshot()));
        Assert.Equal(log.Snapshot()[0], added);
        Assert.Contains(added!, File.ReadAllText(LogPath));
    }

    [Fact]
    public void Snapshot_KeepsTheLast300Lines()
    {
        var log = new MultiboxLog();
        for (var i = 0; i < 305; i++)
            log.Info("line " + i);
        log.Error("boom");

        var lines = log.Snapshot();
        Assert.Equal(300, lines.Count);
        Assert.EndsWith("  line 6", lines[0]);
        Assert.EndsWith("  ERROR: boom", lines[^1]);
    }

    [Fact]
    public void File_IsRotated_PastFiveMebibytes()
    {
        MultiboxPaths.EnsureDirectories();
        File.WriteAllText(LogPath, new string('x', 5 * 1024 * 1024 + 1));

        new MultiboxLog().Info("after rotation");

        Assert.Equal(5 * 1024 * 1024 + 1, new FileInfo(LogPath + ".1").Length);
        Assert.EndsWith("  after rotation" + Environment.NewLine, File.ReadAllText(LogPath));
    }
}
