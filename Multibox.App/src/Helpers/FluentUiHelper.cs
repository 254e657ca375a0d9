/*
 * Shared WinUI presentation helpers: status InfoBars that open with a message or close when it is
 * blank, a mapping from resource-limit outcomes to InfoBar severity, and a yes/no ContentDialog.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Multibox.App.Helpers;

internal static class FluentUiHelper
{
    /// <summary>Shows a non-modal InfoBar; hides it when <paramref name="message"/> is empty.</summary>
    public static void SetStatusInfoBar(InfoBar bar, string message, InfoBarSeverity severity = InfoBarSeverity.Informational)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            bar.IsOpen = false;
            return;
        }

        bar.Message = message;
        bar.Severity = severity;
        bar.IsOpen = true;
    }

    /// <summary>
    /// Both warning outcomes map to Warning; any unlisted value falls back to Informational.
    /// </summary>
    public static InfoBarSeverity ToInfoBarSeverity(ResourceLimitsOutcome outcome) =>
        outcome switch
        {
            ResourceLimitsOutcome.Success => InfoBarSeverity.Success,
            ResourceLimitsOutcome.WarningNoLimits => InfoBarSeverity.Warning,
            ResourceLimitsOutcome.WarningUnavailable => InfoBarSeverity.Warning,
            ResourceLimitsOutcome.Failure => InfoBarSeverity.Error,
            _ => InfoBarSeverity.Informational
        };

    public static void ShowResourceLimitsResult(InfoBar bar, ResourceLimitsPushResult result)
    {
        // A blank title falls back to "Resource limits"; the release overload below leaves the
        // bar's existing Title untouched.
        bar.Title = string.IsNullOrWhiteSpace(result.Title) ? "Resource limits" : result.Title;
        // A blank Message closes the bar even when the outcome is Failure.
        SetStatusInfoBar(bar, result.Message, ToInfoBarSeverity(result.Outcome));
    }

    public static void ShowResourceLimitsResult(InfoBar bar, ResourceLimitsReleaseResult result)
    {
        SetStatusInfoBar(bar, result.Message, ToInfoBarSeverity(result.Outcome));
    }

    public static async Task<bool> ConfirmAsync(
        XamlRoot xamlRoot,
        string title,
        string content,
        string confirmText = "Confirm",
        string cancelText = "Cancel")
    {
        // DefaultButton is Close, so pressing Enter cancels rather than confirms.
        var dialog = new ContentDialog
        {
            Title = title,
            Content = content,
            PrimaryButtonText = confirmText,
            CloseButtonText = cancelText,
            DefaultButton = ContentDialogButton.Close,
            XamlRoot = xamlRoot,
        };

        var result = await dialog.ShowAsync();
        // Only the primary button gives true; the close button or Escape yields None and so false.
        return result == ContentDialogResult.Primary;
    }
}
