/*
 * Builds per-user paths under LocalApplicationData\Multibox, recomputing them on every access.
 * EnsureDirectories creates the root, data and logs folders.
 */
using System;
using System.IO;

namespace Multibox;

public static class MultiboxPaths
{
    /// <summary>Shared per-user root for config, data, and logs (LocalAppData).</summary>
    public static string AppDataRoot =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Multibox");

    public static string DefaultConfigPath => Path.Combine(AppDataRoot, "config.json");
    public static string DefaultDataDirectory => Path.Combine(AppDataRoot, "data");
    public static string LogsDirectory => Path.Combine(AppDataRoot, "logs");

    /// <summary>
    /// CreateDirectory does nothing for folders that already exist, so repeated calls, as each log
    /// line makes, leave existing contents untouched.
    /// </summary>
    public static void EnsureDirectories()
    {
        Directory.CreateDirectory(AppDataRoot);
        Directory.CreateDirectory(DefaultDataDirectory);
        Directory.CreateDirectory(LogsDirectory);
    }
}
