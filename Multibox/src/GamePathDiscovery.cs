/*
 * Finds and checks game install folders. A valid install folder holds the game executable
 * (GamePaths.ExecutableName) and its content file (GamePaths.ContentFileName). The checks run in
 * the order of GameInstallValidationIssue and the first that fails is reported.
 */
namespace Multibox;

public enum GameInstallValidationIssue
{
    None,
    FolderMissing,
    ExecutableMissing,
    WrongExecutableName,
    ContentGgpkMissing,
    LauncherStub,
    EditionMismatch,
}

public static class GamePathDiscovery
{
    /// <summary>
    /// The first usual install folder of the edition that exists on this machine (the
    /// standalone client's, then Steam's), or null when none does.
    /// </summary>
    public static string? GetSuggestedBrowseDirectory(GameEdition edition)
    {
        var label = GamePaths.EditionLabel(edition);
        var roots = new[]
        {
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
        };

        return roots
            .Where(root => !string.IsNullOrEmpty(root))
            .SelectMany(root => new[]
            {
                Path.Combine(root, "Grinding Gear Games", label),
                Path.Combine(root, "Steam", "steamapps", "common", label),
            })
            .FirstOrDefault(Directory.Exists);
    }

    /// <summary>
    /// FolderMissing when the folder does not exist; WrongExecutableName when it holds other
    /// executables but not the game's, ExecutableMissing when it holds none; ContentGgpkMissing
    /// when the content file is absent. LauncherStub and EditionMismatch have no check here.
    /// </summary>
    public static GameInstallValidationIssue GetFolderValidationIssue(GameEdition edition, string folder)
    {
        if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
            return GameInstallValidationIssue.FolderMissing;

        if (!File.Exists(Path.Combine(folder, GamePaths.ExecutableName)))
        {
            return Directory.EnumerateFiles(folder, "*.exe").Any()
                ? GameInstallValidationIssue.WrongExecutableName
                : GameInstallValidationIssue.ExecutableMissing;
        }

        if (!File.Exists(Path.Combine(folder, GamePaths.ContentFileName)))
            return GameInstallValidationIssue.ContentGgpkMissing;

        return GameInstallValidationIssue.None;
    }

    /// <summary>
    /// For a valid folder gives its full path without a trailing separator and the executable in
    /// it; otherwise false with both null.
    /// </summary>
    public static bool TryResolveInstallDirectory(GameEdition edition, string folder, out string? executablePath, out string? installDir)
    {
        executablePath = null;
        installDir = null;
        if (GetFolderValidationIssue(edition, folder) != GameInstallValidationIssue.None)
            return false;

        installDir = Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder));
        executablePath = Path.Combine(installDir, GamePaths.ExecutableName);
        return true;
    }
}
