/*
 * The main window and the shell that hosts the pages. LicenseGate decides what it opens: the
 * instances when the licence holds, else the activation page, which switches to the instances
 * once a licence is activated. The footer shows the current page's actions and a busy ring that
 * follows the shared orchestrator; a back button follows the instances page's inner navigation.
 * When the instances first show and the active edition's official client has no game folder yet,
 * the game folder picker runs.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Multibox.App.Helpers;
using Multibox.App.Pages;
using Windows.Graphics;

namespace Multibox.App;

public sealed partial class MainWindow : Window, IShellHost
{
    private const double MinWidthDips = 480;
    private const double MinHeightDips = 360;
    private const double MaxWidthDips = 1000;
    private const double MaxHeightDips = 800;

    private InstancesPage? _instancesPage;

    public MainWindow()
    {
        InitializeComponent();
        Title = "Multibox";
        WindowChromeHelper.Apply(this);
        AutomationProperties.SetName(BackButton, Loc.Get("Shell.Back"));
        ToolTipService.SetToolTip(BackButton, Loc.Get("Shell.Back"));

        AppServices.Orchestrator.Changed += OnBusyChanged;
        Closed += (_, _) => AppServices.Orchestrator.Changed -= OnBusyChanged;

        if (LicenseGate.IsLicensed(AppServices.Config, out var reason))
        {
            ShowInstances();
        }
        else
        {
            MultiboxLog.Diagnostic($"Not licensed ({reason}); showing activation");
            ContentFrame.Navigate(typeof(LicenseActivationPage));
            ((LicenseActivationPage)ContentFrame.Content).LicenseActivated += ShowInstances;
        }
    }

    public void SetFooterActions(IReadOnlyList<ShellFooterAction> actions)
    {
        FooterPanel.Children.Clear();
        foreach (var action in actions)
        {
            var button = new Button
            {
                Tag = action,
                Content = action.Glyph is null
                    ? action.Label
                    : new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 8,
                        Children = { new FontIcon { Glyph = action.Glyph, FontSize = 14 }, new TextBlock { Text = action.Label } },
                    },
            };
            if (action.IsPrimary)
                button.Style = (Style)Application.Current.Resources["AccentButtonStyle"];
            button.Click += async (_, _) => await RunFooterActionAsync(action);
            FooterPanel.Children.Add(button);
        }

        SetFooterBusy(AppServices.Orchestrator.IsBusy);
    }

    public void ClearFooter() => FooterPanel.Children.Clear();

    /// <summary>Shows the busy ring; footer buttons are disabled while busy.</summary>
    public void SetFooterBusy(bool busy)
    {
        BusyUiHelper.ApplyProgressRing(FooterBusyRing, busy);
        foreach (var child in FooterPanel.Children)
        {
            if (child is Button { Tag: ShellFooterAction action } button)
                button.IsEnabled = action.IsEnabled && !busy;
        }
    }

    /// <summary>Resizes the window to what the current page asks for, within fixed bounds.</summary>
    public void RequestFitToContent()
    {
        if (RootGrid.XamlRoot is not { } xamlRoot)
            return;

        RootGrid.Measure(new Windows.Foundation.Size(double.PositiveInfinity, double.PositiveInfinity));
        var desired = RootGrid.DesiredSize;
        var scale = xamlRoot.RasterizationScale;
        AppWindow.ResizeClient(new SizeInt32(
            (int)Math.Ceiling(Math.Clamp(desired.Width, MinWidthDips, MaxWidthDips) * scale),
            (int)Math.Ceiling(Math.Clamp(desired.Height, MinHeightDips, MaxHeightDips) * scale)));
    }

    private void ShowInstances()
    {
        ClearFooter();
        ContentFrame.Navigate(typeof(InstancesPage));
        var page = (InstancesPage)ContentFrame.Content;
        _instancesPage = page;
        page.InnerNavigationChanged += (_, _) => UpdateBackButton();
        page.AttachNestedShell(this);
        page.Loaded += OnInstancesLoaded;
        UpdateBackButton();
    }

    private async void OnInstancesLoaded(object sender, RoutedEventArgs e)
    {
        var page = (InstancesPage)sender;
        page.Loaded -= OnInstancesLoaded;
        RequestFitToContent();

        var config = AppServices.Config;
        var clientId = GameClientCatalog.DefaultIdFor(config.ActiveGameEdition, GameClientVariant.Official);
        if (GameClientCatalog.Get(config, clientId).GameDirectory is null)
            await GameInstallPicker.TryPickAndApplyAsync(page.XamlRoot);
    }

    private void UpdateBackButton()
    {
        BackButton.Visibility = _instancesPage?.InnerCanGoBack == true ? Visibility.Visible : Visibility.Collapsed;
    }

    private void Back_Click(object sender, RoutedEventArgs e) => _instancesPage?.GoBack();

    private void OnBusyChanged() => AppServices.RunOnUiThread(() => SetFooterBusy(AppServices.Orchestrator.IsBusy));

    /// <summary>
    /// An async action runs as one busy operation; a failure is logged and shown as a notice
    /// rather than ending the app.
    /// </summary>
    private static async Task RunFooterActionAsync(ShellFooterAction action)
    {
        try
        {
            if (action.ClickAsync is { } clickAsync)
                await AppServices.Orchestrator.RunAsync(clickAsync);
            else
                action.Click?.Invoke();
        }
        catch (Exception ex)
        {
            MultiboxLog.Global?.Error($"{action.Label} failed: {ex.Message}");
            App.ShowStatus(ex.Message, StatusToastKind.Error);
        }
    }
}
