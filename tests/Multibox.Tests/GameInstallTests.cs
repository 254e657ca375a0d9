using Xunit;

namespace Multibox.Tests;

public class GameInstallTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "multibox-game-" + Guid.NewGuid().ToString("N"));

    public GameInstallTests()
    {
        TestSetup.DeleteConfig();
        Directory.CreateDirectory(_folder);
    }

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    private void Touch(string name) => File.WriteAllText(Path.Combine(_folder, name), "");

    [Fact]
    public void ValidFolder_Resolves_AndAppliedPathComesBackAfterReload()
    {
        Touch(GamePaths.ExecutableName);
        Touch(GamePaths.ContentFileName);
        var config = new AppConfig { ActiveGameEdition = GameEdition.PathOfExile2 };
        var clientId = GameClientCatalog.DefaultIdFor(config.ActiveGameEdition, GameClientVariant.Official);
        Assert.Null(GameClientCatalog.Get(config, clientId).GameDirectory);

        var edition = GameClientCatalog.Get(config, clientId).Edition;
        Assert.Equal(GameInstallValidationIssue.None, GamePathDiscovery.GetFolderValidationIssue(edition, _folder + Path.DirectorySeparatorChar));
        Assert.True(GamePathDiscovery.TryResolveInstallDirectory(edition, _folder + Path.DirectorySeparatorChar, out var exe, out var installDir));
        Assert.Equal(_folder, installDir);
        Assert.Equal(Path.Combine(_folder, GamePaths.ExecutableName), exe);
        GameClientCatalog.ApplyClientPath(config, clientId, installDir!);
        config.Save();

        var client = GameClientCatalog.Get(AppConfig.Load(), clientId);
        Assert.Equal(GameEdition.PathOfExile2, client.Edition);
        Assert.Equal(_folder, client.GameDirectory);
        Assert.Null(GameClientCatalog.Get(AppConfig.Load(), GameClientCatalog.DefaultIdFor(GameEdition.PathOfExile, GameClientVariant.Official)).GameDirectory);
    }

    [Fact]
    public void ValidationIssues_ReportTheFirstThatApplies()
    {
        Assert.Equal(GameInstallValidationIssue.FolderMissing, Check(Path.Combine(_folder, "missing")));
        Touch(GamePaths.ContentFileName);
        Assert.Equal(GameInstallValidationIssue.ExecutableMissing, Check(_folder));
        Touch("PathOfExile_x64.exe");
        Assert.Equal(GameInstallValidationIssue.WrongExecutableName, Check(_folder));
        File.Delete(Path.Combine(_folder, GamePaths.ContentFileName));
        Touch(GamePaths.ExecutableName);
        Assert.Equal(GameInstallValidationIssue.ContentGgpkMissing, Check(_folder));
        Assert.False(GamePathDiscovery.TryResolveInstallDirectory(GameEdition.PathOfExile, _folder, out _, out var installDir));
        Assert.Null(installDir);

        static GameInstallValidationIssue Check(string folder) => GamePathDiscovery.GetFolderValidationIssue(GameEdition.PathOfExile, folder);
    }

    [Fact]
    public void Get_RejectsUnknownClientId()
    {
        Assert.Throws<ArgumentException>(() => GameClientCatalog.Get(new AppConfig(), "pathofexile3-official"));
    }
}
