/*
 * Colors a window's title bar and caption buttons from the app's current theme resources:
 * transparent backgrounds, with symbols in the primary text color. Apply colors the bar at once,
 * then hooks the root content's Loaded and ActualThemeChanged events so the colors are applied
 * again once theme resources have reached the tree and after every theme switch. Apply must run
 * after the window's Content is set, or no handlers get attached.
 */
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Windows.UI;
using Colors = Microsoft.UI.Colors;

namespace Multibox.App.Helpers;

internal static class WindowChromeHelper
{
    public static void Apply(Window window)
    {
        ApplyTitleBarColors(window);

        // Content is set after Window.Activate() returns, so ActualTheme is still Light at this
        // point on first launch.  Re-apply on Loaded so Application.RequestedTheme has
        // propagated down to this element tree before we read the resources.
        if (window.Content is FrameworkElement root)
        {
            root.Loaded += (_, _) => ApplyTitleBarColors(window);
            root.ActualThemeChanged += (_, _) => ApplyTitleBarColors(window);
        }
    }

    /// <summary>Returns the current theme's base background color for use in non-title-bar code paths.</summary>
    public static Color GetBaseBackgroundColor()
    {
        // Read from the application's resources at call time.
        return Application.Current.Resources["SolidBackgroundFillColorBaseBrush"] is SolidColorBrush brush
            ? brush.Color
            : Color.FromArgb(255, 32, 32, 32);
    }

    /// <summary>
    /// Reads both brushes from application resources on every call, so the colors follow whatever
    /// theme is in effect at that moment.
    /// </summary>
    private static void ApplyTitleBarColors(Window window)
    {
        // If the theme resources aren't ready yet (absent key), leave the title bar at its
        // Fluent defaults rather than forcing a wrong color that won't be corrected until the
        // next theme switch.
        if (Application.Current.Resources["SolidBackgroundFillColorBaseBrush"] is not SolidColorBrush)
        {
            return;
        }

        // Symbol (minimize/maximize/close) color uses the foreground brush.
        if (Application.Current.Resources["TextFillColorPrimaryBrush"] is not SolidColorBrush fgBrush)
        {
            // A missing foreground brush also leaves every title bar color untouched, so colors
            // are never half applied.
            return;
        }

        var fg = fgBrush.Color;

        var titleBar = window.AppWindow.TitleBar;
        titleBar.BackgroundColor          = Colors.Transparent;
        titleBar.InactiveBackgroundColor  = Colors.Transparent;
        titleBar.ForegroundColor          = fg;
        // Inactive colors match the active ones, so the symbols keep the same color when the
        // window loses focus.
        titleBar.InactiveForegroundColor  = fg;
        titleBar.ButtonBackgroundColor        = Colors.Transparent;
        titleBar.ButtonInactiveBackgroundColor = Colors.Transparent;
        titleBar.ButtonForegroundColor        = fg;
        titleBar.ButtonInactiveForegroundColor = fg;
    }
}
