/*
 * Shows one short message at a time in a small borderless window that never takes focus. The
 * window is sized to the measured text and placed at the bottom centre of the work area of the
 * display holding the main window. ShowMessage sets the text and accent colour, measures the text,
 * converts dips to pixels with the main window's scale, then resizes and positions the window. It
 * then starts an async show that fades in, waits, fades out and hides. A later call cancels the
 * pending hide through the shared CancellationTokenSource, so the newer message takes over the
 * window.
 */
using Microsoft.UI;
using Microsoft.UI.Composition.SystemBackdrops;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using System;
using System.Threading;
using System.Threading.Tasks;
using WinRT.Interop;

namespace Multibox.App.Helpers;

/// <summary>
/// Borderless acrylic overlay at bottom-center of the work area of the main window's display.
/// Shown without taking focus.
/// </summary>
public sealed partial class StatusToastWindow : Window
{
    /// <summary>
    /// Sizes are in device-independent pixels, and ToPx converts them with the display scale; for
    /// example, the 50-dip height becomes 75 px at scale 1.5.
    /// </summary>
    private const double WindowHeightDips = 50;
    private const double DefaultWidthDips = 160;
    private const double MaxWidthDips = 400;
    /// <summary>
    /// This is added to the measured text width to cover the grid's 14-dip padding on each side (2
    /// × 14 = 28).
    /// </summary>
    private const double WidthChromeDips = 28;
    private const double BottomMarginDips = 12;

    /// <summary>
    /// Cancels the hide of the message currently shown, and is replaced on every show.
    /// </summary>
    private CancellationTokenSource? _hideCts;
    /// <summary>
    /// Set once EnsureInitialized has shown, styled and hidden the window; _hwnd holds the handle
    /// from then on.
    /// </summary>
    private bool _initialized;
    private IntPtr _hwnd;

    public StatusToastWindow()
    {
        InitializeComponent();
        ConfigurePresenter();

        // Extend client area into the title-bar region so the runtime doesn't
        // reserve a standard caption strip.
        ExtendsContentIntoTitleBar = true;
        AppWindow.IsShownInSwitchers = false;
        AppWindow.Title = "";
        AppWindow.TitleBar.ExtendsContentIntoTitleBar = true;
        // Any exception from collapsing the title-bar height is ignored, so the window is still
        // built with the default height option.
        try
        {
            AppWindow.TitleBar.PreferredHeightOption =
                TitleBarHeightOption.Collapsed;
        }
        catch
        {
        }

        // Own system backdrop on this window only.
        SystemBackdrop = new StatusToastAcrylicBackdrop();
    }

    public void ShowMessage(string message, bool accentOn, int durationMs, StatusToastKind kind)
    {
        // This must run first, because it obtains the native handle that the sizing and showing
        // calls below use.
        EnsureInitialized();
        MessageText.Text = message;
        ApplyKindColors(kind);
        AnimateAccent(accentOn);
        MessageText.InvalidateMeasure();
        // Measuring with unlimited space makes DesiredSize the width of the whole text on one
        // line, whatever the window's current size is; MeasureWidthDips reads it right after.
        MessageText.Measure(new Windows.Foundation.Size(
            double.PositiveInfinity, double.PositiveInfinity));

        var scale = GetScale();
        var widthPx = ToPx(MeasureWidthDips(message), scale);
        var heightPx = ToPx(WindowHeightDips, scale);
        ApplyExactSize(widthPx, heightPx, scale);
        // The show is not awaited, so ShowMessage returns at once while the show, wait and hide
        // continue asynchronously.
        _ = ShowAnimatedAsync(durationMs, widthPx, heightPx, scale);
    }

    private void EnsureInitialized()
    {
        if (_initialized) return;

        // Showing the window once without activation gives it a native handle, so the ex-styles
        // and client size can be applied before the first message; the window is then hidden again
        // right away.
        AppWindow.Show(activateWindow: false);
        _hwnd = WindowNative.GetWindowHandle(this);
        NativeWindowHelper.ApplyToastExStyles(_hwnd);
        var scale = GetScale();
        NativeWindowHelper.ResizeClientExact(
            _hwnd,
            ToPx(DefaultWidthDips, scale),
            ToPx(WindowHeightDips, scale));
        NativeWindowHelper.HideNoActivate(_hwnd);
        _initialized = true;
    }

    private void ConfigurePresenter()
    {
        var presenter = OverlappedPresenter.Create();
        presenter.IsResizable = false;
        presenter.IsMaximizable = false;
        presenter.IsMinimizable = false;
        // A minimum of 1 lets the window be sized down to the small toast dimensions.
        presenter.PreferredMinimumWidth = 1;
        presenter.PreferredMinimumHeight = 1;
        presenter.SetBorderAndTitleBar(hasBorder: true, hasTitleBar: false);
        AppWindow.SetPresenter(presenter);
    }

    private void ApplyKindColors(StatusToastKind kind)
    {
        // Warning and Error fall back to the accent brush when their themed brush is missing; if
        // that lookup also fails, the bar keeps its previous fill.
        var brush = kind switch
        {
            StatusToastKind.Warning => TryBrush("SystemFillColorCautionBrush")
                                       ?? TryBrush("AccentFillColorDefaultBrush"),
            StatusToastKind.Error => TryBrush("SystemFillColorCriticalBrush")
                                     ?? TryBrush("AccentFillColorDefaultBrush"),
            _ => TryBrush("AccentFillColorDefaultBrush"),
        };
        if (brush is not null)
            AccentBar.Fill = brush;
    }

    private static Brush? TryBrush(string key)
    {
        // Looks only in the application's resources and returns null unless the value found is a
        // Brush.
        if (Application.Current.Resources.TryGetValue(key, out var value) &&
            value is Brush brush)
            return brush;
        return null;
    }

    private void AnimateAccent(bool accentOn)
    {
        // The off values match the XAML defaults (opacity 0.2, width 36), so turning the accent
        // off returns the bar to its initial look.
        var target = accentOn ? 1.0 : 0.2;
        var width = accentOn ? 60.0 : 36.0;
        var duration = TimeSpan.FromMilliseconds(180);

        var opacityAnim = new DoubleAnimation
        {
            To = target,
            Duration = duration,
            EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut },
            EnableDependentAnimation = true,
        };
        Storyboard.SetTarget(opacityAnim, AccentBar);
        Storyboard.SetTargetProperty(opacityAnim, "Opacity");

        // Width is a layout property, so its animation runs only with EnableDependentAnimation
        // set.
        var widthAnim = new DoubleAnimation
        {
            To = width,
            Duration = duration,
            EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut },
            EnableDependentAnimation = true,
        };
        Storyboard.SetTarget(widthAnim, AccentBar);
        Storyboard.SetTargetProperty(widthAnim, "Width");

        var sb = new Storyboard();
        sb.Children.Add(opacityAnim);
        sb.Children.Add(widthAnim);
        sb.Begin();
    }

    private double MeasureWidthDips(string message)
    {
        var desired = MessageText.DesiredSize.Width;
        // A width of 1 or less means layout produced no size, so an estimate of 7.6 dips per
        // character is used instead; for example, 20 characters gives 152.
        if (desired <= 1)
            desired = Math.Ceiling(message.Length * 7.6);
        // The result always lies between 160 and 400 dips. A desired width of 100 gives 128, which
        // is raised to 160. A width of 300 gives 328. A width of 500 gives 528, which is capped at
        // 400.
        return Math.Clamp(
            Math.Max(DefaultWidthDips, desired + WidthChromeDips),
            DefaultWidthDips,
            MaxWidthDips);
    }

    private double GetScale()
    {
        // The main window's scale is tried first so the toast matches the display it is placed on.
        // The pattern also rejects a null XamlRoot or a non-positive scale. The method then falls
        // back to this window's own scale, then to 1.0.
        if (App.CurrentMainWindow?.Content is FrameworkElement fe &&
            fe.XamlRoot?.RasterizationScale is > 0 and var mainScale)
            return mainScale;
        if (Content is FrameworkElement fe2 &&
            fe2.XamlRoot?.RasterizationScale is > 0 and var scale)
            return scale;
        return 1.0;
    }

    /// <summary>
    /// Rounds to whole pixels and never returns less than 1; for example, 160 dips at scale 1.25
    /// gives 200 px.
    /// </summary>
    private static int ToPx(double dips, double scale) =>
        Math.Max(1, (int)Math.Round(dips * scale));

    private void ApplyExactSize(int widthPx, int heightPx, double scale)
    {
        if (_hwnd == IntPtr.Zero)
            _hwnd = WindowNative.GetWindowHandle(this);
        // The window is resized through both AppWindow and the native helper before it is moved,
        // since the position is computed from AppWindow.Size.
        AppWindow.ResizeClient(new Windows.Graphics.SizeInt32(widthPx, heightPx));
        NativeWindowHelper.ResizeClientExact(_hwnd, widthPx, heightPx);
        PositionBottomCenter(scale);
    }

    private void PositionBottomCenter(double scale)
    {
        var area = DisplayArea.Primary;
        var mainAppWindow = App.CurrentMainWindow?.AppWindow;
        if (mainAppWindow is not null)
        {
            // The Nearest fallback still yields a display when the main window lies off every
            // screen; with no main window, the primary display is used.
            area = DisplayArea.GetFromWindowId(mainAppWindow.Id, DisplayAreaFallback.Nearest);
        }

        var workArea = area.WorkArea;
        var margin = ToPx(BottomMarginDips, scale);
        var toast = AppWindow.Size;
        // For example, a work area at 0,0 of 1920×1040 with a 240×75 px toast and an 18 px margin
        // gives x = 840 and y = 947.
        var x = workArea.X + (workArea.Width - toast.Width) / 2;
        var y = workArea.Y + workArea.Height - toast.Height - margin;
        AppWindow.Move(new Windows.Graphics.PointInt32(x, y));
        if (_hwnd != IntPtr.Zero)
            NativeWindowHelper.MoveNoActivate(_hwnd, x, y);
    }

    private async Task ShowAnimatedAsync(
        int durationMs,
        int widthPx,
        int heightPx,
        double scale)
    {
        // Cancelling the previous source makes its pending delay throw, so the older call stops
        // before hiding the window this call is about to show.
        _hideCts?.Cancel();
        _hideCts = new CancellationTokenSource();
        var token = _hideCts.Token;

        NativeWindowHelper.ApplyToastExStyles(_hwnd);
        NativeWindowHelper.ShowNoActivate(_hwnd);
        ApplyExactSize(widthPx, heightPx, scale);

        // Repeats the sizing on a later dispatcher pass, so the size and position are set again
        // after UI work already queued has run.
        DispatcherQueue.TryEnqueue(() =>
        {
            ApplyExactSize(widthPx, heightPx, scale);
        });

        // Fade in + slide up
        await PlayEnterAnimationAsync();

        try
        {
            // Keeps the message up for at least 400 ms, even when durationMs is zero or negative.
            await Task.Delay(Math.Max(400, durationMs), token);
            await PlayExitAnimationAsync();
            // A newer message may arrive during the exit animation; checking the token here keeps
            // this call from hiding the window that message now uses.
            if (token.IsCancellationRequested)
                return;

            NativeWindowHelper.HideNoActivate(_hwnd);
        }
        catch (TaskCanceledException)
        {
            // New message replaced this one
        }
    }

    private Task PlayEnterAnimationAsync()
    {
        // Reset before each entry so every show starts transparent and 12 dips low, whatever state
        // the last exit animation left.
        RootGrid.Opacity = 0;
        SlideTransform.Y = BottomMarginDips;
        return PlaySlideOpacityAsync(toOpacity: 1, toY: 0, ms: 220);
    }

    private Task PlayExitAnimationAsync() =>
        PlaySlideOpacityAsync(toOpacity: 0, toY: 10, ms: 160);

    private Task PlaySlideOpacityAsync(double toOpacity, double toY, int ms)
    {
        // Completes when the storyboard's Completed event fires, which lets callers await the
        // animation.
        var tcs = new TaskCompletionSource();
        var duration = TimeSpan.FromMilliseconds(ms);

        var opacity = new DoubleAnimation
        {
            To = toOpacity,
            Duration = duration,
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
            EnableDependentAnimation = true,
        };
        Storyboard.SetTarget(opacity, RootGrid);
        Storyboard.SetTargetProperty(opacity, "Opacity");

        var slideY = new DoubleAnimation
        {
            To = toY,
            Duration = duration,
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
            EnableDependentAnimation = true,
        };
        Storyboard.SetTarget(slideY, SlideTransform);
        Storyboard.SetTargetProperty(slideY, "Y");

        var storyboard = new Storyboard();
        storyboard.Children.Add(opacity);
        storyboard.Children.Add(slideY);
        storyboard.Completed += (_, _) => tcs.TrySetResult();
        storyboard.Begin();
        return tcs.Task;
    }
}
