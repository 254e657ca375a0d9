/*
 * Folder picking tied to the main window, through the Windows App SDK's own picker.
 */
using Microsoft.Windows.Storage.Pickers;

namespace Multibox.App.Helpers;

internal static class PickerHelper
{
    /// <summary>
    /// Opens at <paramref name="initialDirectory"/> when it exists (the picker falls back to its
    /// last folder otherwise); returns the chosen folder's path, or null when cancelled.
    /// </summary>
    public static async Task<string?> PickGameFolderAsync(string? initialDirectory)
    {
        if (App.CurrentMainWindow is not { } window)
            return null;

        var picker = new FolderPicker(window.AppWindow.Id);
        if (!string.IsNullOrWhiteSpace(initialDirectory))
            picker.SuggestedFolder = initialDirectory;

        var result = await picker.PickSingleFolderAsync();
        return result?.Path;
    }
}
