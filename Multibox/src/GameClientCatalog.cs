/*
 * Names the game client installs and keeps each one's folder in AppConfig.ClientPaths. An install
 * id is "<edition>-<variant>" in lower case, for example "pathofexile2-official".
 */
namespace Multibox;

public enum GameClientVariant
{
    Official,
}

/// <summary>One client install: its id, edition, variant and folder (null until chosen).</summary>
public sealed record GameClientInstall(string Id, GameEdition Edition, GameClientVariant Variant, string? GameDirectory);

public static class GameClientCatalog
{
    public static string DefaultIdFor(GameEdition edition, GameClientVariant variant) =>
        $"{edition}-{variant}".ToLowerInvariant();

    /// <summary>Throws ArgumentException for an id that DefaultIdFor does not give.</summary>
    public static GameClientInstall Get(AppConfig config, string clientInstallId)
    {
        var parts = clientInstallId.Split('-', 2);
        if (parts.Length != 2
            || !Enum.TryParse<GameEdition>(parts[0], ignoreCase: true, out var edition)
            || !Enum.TryParse<GameClientVariant>(parts[1], ignoreCase: true, out var variant)
            || DefaultIdFor(edition, variant) != clientInstallId)
            throw new ArgumentException($"Unknown client install '{clientInstallId}'.", nameof(clientInstallId));

        config.ClientPaths.TryGetValue(clientInstallId, out var directory);
        return new GameClientInstall(clientInstallId, edition, variant, directory);
    }

    /// <summary>Records the folder in the config; the caller saves it.</summary>
    public static void ApplyClientPath(AppConfig config, string clientInstallId, string installDir)
    {
        Get(config, clientInstallId);
        config.ClientPaths[clientInstallId] = installDir;
    }
}
