/*
 * Hosts an inner Frame that opens on the instance list, and gives the shell back navigation and a
 * change event for it. The shell host is passed to whichever inner page implements IShellPage. The
 * previous page is detached first, so only one page holds the host at a time. Leaving this page
 * detaches that page and drops the host.
 */
using System;
using Multibox.App.Helpers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace Multibox.App.Pages;

public sealed partial class InstancesPage : Page
{
    private IShellHost? _shellHost;
    private IShellPage? _nestedShellPage;

    public InstancesPage()
    {
        InitializeComponent();
        InstancesFrame.Navigated += OnInnerNavigated;
    }

    public bool InnerCanGoBack => InstancesFrame.CanGoBack;
    public bool IsShowingDetails => InstancesFrame.Content is InstanceDetailsPage;

    public event EventHandler? InnerNavigationChanged;

    public void GoBack()
    {
        if (!InstancesFrame.CanGoBack)
        {
            return;
        }

        InstancesFrame.GoBack();
    }

    public void AttachNestedShell(IShellHost host)
    {
        _shellHost = host;
        AttachCurrentNestedPage();
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);

        // Content is kept when returning to this page, so the list loads only once;
        // OnInnerNavigated then attaches it.
        if (InstancesFrame.Content is null)
        {
            InstancesFrame.Navigate(typeof(InstancesListPage));
            return;
        }

        AttachCurrentNestedPage();
    }

    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
        base.OnNavigatedFrom(e);
        DetachNestedShellPage();
        _shellHost = null;
    }

    private void OnInnerNavigated(object sender, NavigationEventArgs e)
    {
        AttachCurrentNestedPage();
        InnerNavigationChanged?.Invoke(this, EventArgs.Empty);
    }

    private void AttachCurrentNestedPage()
    {
        DetachNestedShellPage();

        // Before AttachNestedShell or after leaving, no page is attached.
        if (_shellHost is null)
        {
            return;
        }

        if (InstancesFrame.Content is IShellPage page)
        {
            _nestedShellPage = page;
            page.AttachShell(_shellHost);
            return;
        }

        // A non-IShellPage inner page provides no footer, so the previous page's footer is
        // cleared.
        _shellHost.ClearFooter();
    }

    private void DetachNestedShellPage()
    {
        if (_nestedShellPage is null)
        {
            return;
        }

        _nestedShellPage.DetachShell();
        _nestedShellPage = null;
    }
}
