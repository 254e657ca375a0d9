/*
 * Ties page controls to the shared orchestrator's busy state. WirePage reapplies a page's callback
 * on load and on each Changed event, and the other methods toggle progress rings and inputs.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Multibox.App.Helpers;

/// <summary>
/// Keeps page controls in sync with <see cref="OperationOrchestrator"/> and supports
/// progress rings and enable/disable for every input on the page.
/// </summary>
internal static class BusyUiHelper
{
    /// <summary>
    /// Runs <paramref name="applyBusyState"/> when the page loads and whenever the shared orchestrator
    /// reports a busy/idle transition (see <see cref="OperationOrchestrator.Changed"/>).
    /// Unsubscribes on <see cref="FrameworkElement.Unloaded"/> so navigation does not leak the delegate.
    /// </summary>
    public static void WirePage(Page page, Action applyBusyState)
    {
        // OnChanged is a local function, so the delegate added on load and the one removed on
        // unload compare equal by target and method, and -= really detaches it.
        void OnChanged() => AppServices.RunOnUiThread(applyBusyState);

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Each handler removes itself. Subscription and the first apply therefore happen on
            // the first Loaded only, and unsubscribing happens on the first Unloaded only.
            page.Loaded -= OnLoaded;
            AppServices.Orchestrator.Changed += OnChanged;
            // Applied at once so the page shows a busy state that began before it loaded, without
            // waiting for the next Changed.
            applyBusyState();
        }

        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            page.Unloaded -= OnUnloaded;
            AppServices.Orchestrator.Changed -= OnChanged;
        }

        page.Loaded += OnLoaded;
        page.Unloaded += OnUnloaded;
    }

    /// <summary>Visible + active while <paramref name="busy"/>.</summary>
    public static void ApplyProgressRing(ProgressRing ring, bool busy)
    {
        ring.IsActive = busy;
        ring.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Disables every <see cref="Control"/> in <paramref name="panel"/> while busy without
    /// detaching the underlying models or losing form state.
    /// </summary>
    public static void SetPanelInputEnabled(Panel panel, bool enabled) => Walk(panel, enabled);

    /// <summary>
    /// Descends only into Panel children and a Border's single Child. Content hosted inside a
    /// Control is not visited, though the Control itself is toggled. The root Panel is not a
    /// Control, so it stays enabled.
    /// </summary>
    private static void Walk(DependencyObject node, bool enabled)
    {
        if (node is Control c)
            c.IsEnabled = enabled;

        if (node is Panel p)
        {
            foreach (UIElement child in p.Children)
                Walk(child, enabled);
        }
        else if (node is Border b && b.Child is { } child)
        {
            Walk(child, enabled);
        }
    }
}
