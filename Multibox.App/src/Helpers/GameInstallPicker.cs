/*
 * Runs the flow for choosing a game install folder. An instructions dialog offers to browse, and a
 * folder picker opens at a suggested start folder. The chosen folder is then checked for the
 * client's edition, and on success the resolved install directory is written into the config and
 * saved. An invalid folder produces a localized explanation and a retry dialog, and the loop
 * repeats until the user succeeds or backs out at either dialog. The instructions content is
 * public, and the small TextBlock factories style its lines.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Multibox.App.Helpers;

/// <summary>Shared game path browse/validate flow.</summary>
internal static class GameInstallPicker
{
    /// <summary>
    /// Shortcut for the default official client of the configured active edition, so callers need
    /// no client id.
    /// </summary>
    public static async Task<bool> TryPickAndApplyAsync(XamlRoot xamlRoot)
    {
        var clientId = GameClientCatalog.DefaultIdFor(
            AppServices.Config.ActiveGameEdition,
            GameClientVariant.Official);
        return await TryPickClientAsync(xamlRoot, clientId);
    }

    public static async Task<bool> TryPickClientAsync(XamlRoot xamlRoot, string clientInstallId)
    {
        // Each pass shows the instructions again before the picker reopens; the method returns
        // false on any cancel and true only after the config is saved.
        while (true)
        {
            if (!await ConfirmBrowseAsync(xamlRoot))
                return false;

            // Looked up on every pass, so the start folder follows the current config.
            var client = GameClientCatalog.Get(AppServices.Config, clientInstallId);

            // Start-folder fallback: the client's own saved directory, else a discovered
            // suggestion for its edition, else the global game directory; if all are null, the
            // picker gets null.
            var initial = client.GameDirectory
                          ?? GamePathDiscovery.GetSuggestedBrowseDirectory(client.Edition)
                          ?? AppServices.Config.GameDirectory;
            var folder = await PickerHelper.PickGameFolderAsync(initial);
            if (folder == null)
                return false;

            var issue = GamePathDiscovery.GetFolderValidationIssue(client.Edition, folder);
            // Both checks must pass. If validation reports None but resolution fails, the message
            // falls to the generic invalid-folder text through the default switch arm.
            if (issue == GameInstallValidationIssue.None
                && GamePathDiscovery.TryResolveInstallDirectory(client.Edition, folder, out _, out var installDir))
            {
                // The resolved directory, not necessarily the picked one, is stored, and it is
                // saved at once so the choice persists.
                GameClientCatalog.ApplyClientPath(AppServices.Config, clientInstallId, installDir!);
                AppServices.Config.Save();
                return true;
            }

            var message = FormatValidationIssue(issue, client.Edition);
            // Cancel ends the flow with false; Try again loops back to the instructions dialog.
            if (!await ShowInvalidFolderAsync(xamlRoot, message))
                return false;
        }
    }

    /// <summary>
    /// Only two messages take arguments: the expected executable name and the edition label. Every
    /// other value, including None, gets the generic invalid-folder text.
    /// </summary>
    public static string FormatValidationIssue(GameInstallValidationIssue issue, GameEdition edition)
        => issue switch
        {
            GameInstallValidationIssue.FolderMissing => Loc.Get("Dialog.FirstRun.Error.FolderMissing"),
            GameInstallValidationIssue.ExecutableMissing => Loc.Get("Dialog.FirstRun.Error.ExecutableMissing"),
            GameInstallValidationIssue.WrongExecutableName => Loc.Format(
                "Dialog.FirstRun.Error.WrongExecutableName",
                "PathOfExile.exe"),
            GameInstallValidationIssue.ContentGgpkMissing => Loc.Get("Dialog.FirstRun.Error.ContentGgpkMissing"),
            GameInstallValidationIssue.LauncherStub => Loc.Get("Dialog.FirstRun.Error.LauncherStub"),
            GameInstallValidationIssue.EditionMismatch => Loc.Format(
                "Dialog.FirstRun.Error.EditionMismatch",
                GamePaths.EditionLabel(edition)),
            _ => Loc.Get("Dialog.FirstRun.InvalidFolder"),
        };

    /// <summary>
    /// Builds a new panel on each call, since a XAML element can have only one parent. Layout:
    /// intro, three numbered steps, a card listing the required files, then a hint, capped at 420
    /// wide.
    /// </summary>
    public static UIElement CreateInstructionsContent()
    {
        var panel = new StackPanel { Spacing = 10, MaxWidth = 420 };

        panel.Children.Add(Muted(Loc.Get("Dialog.FirstRun.Intro")));

        var steps = new StackPanel { Spacing = 6, Margin = new Thickness(0, 4, 0, 0) };
        steps.Children.Add(Step(1, Loc.Get("Dialog.FirstRun.Step1")));
        steps.Children.Add(Step(2, Loc.Get("Dialog.FirstRun.Step2")));
        steps.Children.Add(Step(3, Loc.Get("Dialog.FirstRun.Step3")));
        panel.Children.Add(steps);

        // The card's brushes are theme resources looked up by key in the application resources.
        var files = new Border
        {
            Padding = new Thickness(12, 10, 12, 10),
            Background = (Brush)Application.Current.Resources["CardBackgroundFillColorDefaultBrush"],
            BorderBrush = (Brush)Application.Current.Resources["CardStrokeColorDefaultBrush"],
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
        };

        var filesPanel = new StackPanel { Spacing = 4 };
        filesPanel.Children.Add(SemiBold(Loc.Get("Dialog.FirstRun.RequiredFiles")));
        filesPanel.Children.Add(Mono("PathOfExile.exe"));
        filesPanel.Children.Add(Mono("Content.ggpk"));
        files.Child = filesPanel;
        panel.Children.Add(files);

        panel.Children.Add(Muted(Loc.Get("Dialog.FirstRun.Hint")));

        return panel;
    }

    /// <summary>
    /// True only when Browse is pressed; Later or dismissing the dialog gives false.
    /// </summary>
    private static async Task<bool> ConfirmBrowseAsync(XamlRoot xamlRoot)
    {
        var dialog = new ContentDialog
        {
            Title = Loc.Get("Dialog.FirstRun.Title"),
            Content = CreateInstructionsContent(),
            PrimaryButtonText = Loc.Get("Dialog.FirstRun.Browse"),
            CloseButtonText = Loc.Get("Dialog.FirstRun.Later"),
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = xamlRoot,
        };

        return await dialog.ShowAsync() == ContentDialogResult.Primary;
    }

    private static async Task<bool> ShowInvalidFolderAsync(XamlRoot xamlRoot, string message)
    {
        var dialog = new ContentDialog
        {
            Title = Loc.Get("Dialog.FirstRun.InvalidTitle"),
            Content = new TextBlock
            {
                Text = message,
                TextWrapping = TextWrapping.WrapWholeWords,
                MaxWidth = 400,
            },
            PrimaryButtonText = Loc.Get("Dialog.FirstRun.TryAgain"),
            CloseButtonText = Loc.Get("Dialog.Cancel"),
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = xamlRoot,
        };

        return await dialog.ShowAsync() == ContentDialogResult.Primary;
    }

    /// <summary>
    /// Numbers the line, e.g. Step(2, "Pick folder") gives "2. Pick folder".
    /// </summary>
    private static TextBlock Step(int number, string text) => new()
    {
        Text = $"{number}. {text}",
        TextWrapping = TextWrapping.WrapWholeWords,
    };

    private static TextBlock Muted(string text) => new()
    {
        Text = text,
        TextWrapping = TextWrapping.WrapWholeWords,
        Opacity = 0.92,
    };

    private static TextBlock SemiBold(string text) => new()
    {
        Text = text,
        FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
        TextWrapping = TextWrapping.WrapWholeWords,
    };

    /// <summary>
    /// A leading bullet and Consolas make file names read as literal names.
    /// </summary>
    private static TextBlock Mono(string text) => new()
    {
        Text = "• " + text,
        FontFamily = new FontFamily("Consolas"),
        TextWrapping = TextWrapping.WrapWholeWords,
    };
}
