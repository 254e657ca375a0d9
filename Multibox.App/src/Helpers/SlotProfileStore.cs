/*
 * Keeps the instance slots as JSON in slots.json under MultiboxPaths.DefaultDataDirectory.
 */
using System.Text.Json;
using Multibox.App.Models;

namespace Multibox.App.Helpers;

internal static class SlotProfileStore
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    private static string FilePath => Path.Combine(MultiboxPaths.DefaultDataDirectory, "slots.json");

    /// <summary>The saved slots in slot order; none before the first save.</summary>
    public static List<SlotProfileRow> Load()
    {
        if (!File.Exists(FilePath))
            return [];

        var rows = JsonSerializer.Deserialize<List<SlotProfileRow>>(File.ReadAllText(FilePath), JsonOptions) ?? [];
        return rows.OrderBy(row => row.Slot).ToList();
    }

    public static void Save(IEnumerable<SlotProfileRow> rows)
    {
        MultiboxPaths.EnsureDirectories();
        File.WriteAllText(FilePath, JsonSerializer.Serialize(rows, JsonOptions));
    }
}
