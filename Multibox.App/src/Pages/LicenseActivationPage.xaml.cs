/*
 * Lets the user enter a product key and activate it for this machine, with all visible text taken
 * from localized strings. A click trims the key and rejects anything under eight characters. It
 * then locks the input, sends the key with a machine id, and on success stores the activation and
 * raises LicenseActivated. Every status change asks the main window to refit to the content.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.System;
using Multibox.App.Helpers;
using Multibox.Core.Helpers;

namespace Multibox.App.Pages;

public sealed partial class LicenseActivationPage : Page
{
    public event Action? LicenseActivated;

    public LicenseActivationPage()
    {
        InitializeComponent();
        ApplyLocalization();
        // Loading and every resize ask for a refit; nothing happens if the main window is not an
        // IShellHost.
        Loaded += (_, _) => (App.CurrentMainWindow as IShellHost)?.RequestFitToContent();
        SizeChanged += (_, _) => (App.CurrentMainWindow as IShellHost)?.RequestFitToContent();
    }

    private void ApplyLocalization()
    {
        TitleText.Text = Loc.Get("License.Title");
        DescriptionText.Text = Loc.Get("License.Description");
        KeyBox.PlaceholderText = Loc.Get("License.KeyPlaceholder");
        ActivateButton.Content = Loc.Get("License.Activate");
        BuyLink.Content = Loc.Get("License.Buy");
    }

    private async void Activate_Click(object sender, RoutedEventArgs e)
    {
        var key = KeyBox.Text?.Trim() ?? "";
        // The check runs on the trimmed text, so "  abc1234 " (seven characters) is rejected
        // before any busy state or network call.
        if (key.Length < 8)
        {
            ShowError(Loc.Get("License.Invalid"));
            return;
        }

        SetBusy(true);
        try
        {
            var config = AppServices.Config;
            var machineId = LicenseClient.GetStableMachineId();
            var client = new LicenseClient(config.LicenseApiBaseUrl);
            var result = await client.ActivateAsync(key, machineId);
            // A reply counts only if it succeeded and carries both a token and an expiry;
            // otherwise the server's error, or the generic message, is shown.
            if (!result.Success || result.Token == null || result.ValidUntil == null)
            {
                ShowError(result.Error ?? Loc.Get("License.Invalid"));
                return;
            }

            LicenseGate.StoreActivation(config, result.Token, result.ValidUntil.Value, result.KeyMasked, machineId);
            StatusBar.Severity = InfoBarSeverity.Success;
            StatusBar.Message = Loc.Get("License.Success");
            StatusBar.IsOpen = true;
            LicenseActivated?.Invoke();
        }
        catch (System.Net.Http.HttpRequestException)
        {
            ShowError(Loc.Get("License.NetworkError"));
        }
        catch (Exception ex)
        {
            ShowError(ex.Message);
        }
        finally
        {
            // This runs on every path, including the return above. The success or error message
            // stays visible because only the busy branch rewrites the status bar.
            SetBusy(false);
        }
    }

    private async void Buy_Click(object sender, RoutedEventArgs e)
    {
        // Removing a trailing slash joins the pricing path with exactly one slash.
        var baseUrl = AppServices.Config.LicenseApiBaseUrl.TrimEnd('/');
        await Launcher.LaunchUriAsync(new Uri($"{baseUrl}/pricing"));
    }

    private void ShowError(string message)
    {
        StatusBar.Severity = InfoBarSeverity.Error;
        StatusBar.Message = message;
        StatusBar.IsOpen = true;
        RequestFit();
    }

    private void SetBusy(bool busy)
    {
        ActivateButton.IsEnabled = !busy;
        KeyBox.IsEnabled = !busy;
        BusyRing.IsActive = busy;
        BusyRing.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
        if (busy)
        {
            StatusBar.Severity = InfoBarSeverity.Informational;
            StatusBar.Message = Loc.Get("License.Activating");
            StatusBar.IsOpen = true;
        }
        RequestFit();
    }

    private static void RequestFit() => (App.CurrentMainWindow as IShellHost)?.RequestFitToContent();
}
