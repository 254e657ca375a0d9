/*
 * Checks a Velopack release feed for a newer version, remembers the result, and can later download
 * that version and restart into it. The feed comes from the caller or, when that is blank, from
 * the MULTIBOX_UPDATE_URL environment variable. A manager is only used when the app is an
 * installed Velopack app. CheckForUpdateAsync stores any update it finds in shared static state
 * and raises AvailabilityChanged. DownloadAndApplyAsync depends on that state, so a check that
 * finds an update must come first.
 */
using NuGet.Versioning;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Velopack;
using Velopack.Locators;
using Velopack.Sources;

namespace Multibox.App.Helpers;

/// <summary>
/// Result of querying the Velopack release feed.
/// </summary>
public sealed record UpdateCheckResult(
    bool CheckSucceeded,
    bool UpdateAvailable,
    string CurrentVersion,
    string? AvailableVersion,
    string? Message);

/// <summary>
/// Checks for and applies updates via a Velopack release feed given by the caller
/// or by <c>MULTIBOX_UPDATE_URL</c>.
/// </summary>
public static class UpdateHelper
{
    /// <summary>
    /// Set by each check that reaches the feed and cleared by ClearPendingUpdate; null means no
    /// update is known.
    /// </summary>
    private static UpdateInfo? _pendingUpdate;

    /// <summary>
    /// Raised with a null sender, since the class is static; handlers read IsUpdateAvailable and
    /// PendingVersion for the new state.
    /// </summary>
    public static event EventHandler? AvailabilityChanged;

    public static bool IsUpdateAvailable => _pendingUpdate is not null;

    public static string? PendingVersion => _pendingUpdate?.TargetFullRelease?.Version?.ToString();

    /// <summary>
    /// Current app version: prefers the version Velopack recorded on install/update,
    /// falling back to the assembly version.
    /// </summary>
    public static string GetCurrentVersion(string? feedUrl = null)
    {
        feedUrl = ResolveFeedUrl(feedUrl);
        if (!string.IsNullOrWhiteSpace(feedUrl))
        {
            try
            {
                // A manager is built here only to read the installed version; any failure falls
                // through to the assembly version.
                var mgr = new UpdateManager(new SimpleWebSource(feedUrl));
                if (mgr.IsInstalled && mgr.CurrentVersion is not null)
                {
                    var v = mgr.CurrentVersion.ToString();
                    if (!string.IsNullOrWhiteSpace(v))
                        return v;
                }
            }
            catch { /* fall through */ }
        }
        return GetAssemblyVersion();
    }

    private static string GetAssemblyVersion()
    {
        var asm = typeof(UpdateHelper).Assembly;
        var informational = asm.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion;
        if (!string.IsNullOrWhiteSpace(informational))
        {
            // Drops build metadata after '+', so 1.4.0+abc123 becomes 1.4.0.
            var plus = informational.IndexOf('+', StringComparison.Ordinal);
            return plus >= 0 ? informational[..plus] : informational;
        }

        var version = asm.GetName().Version;
        if (version is null) return "0.0.0";
        return version.Revision > 0
            ? $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}"
            : $"{version.Major}.{version.Minor}.{version.Build}";
    }

    /// <summary>
    /// Query the release feed for a newer version. Fail-soft: network/404 errors
    /// return <c>CheckSucceeded = false</c> with a message, never an exception.
    /// </summary>
    public static async Task<UpdateCheckResult> CheckForUpdateAsync(
        string? feedUrl,
        CancellationToken ct = default)
    {
        var current = GetCurrentVersion(feedUrl);

        try
        {
            var mgr = TryCreateManager(feedUrl);
            // With no feed, or an app that is not installed, any earlier pending update is cleared
            // and the result reports failure with no message.
            if (mgr is null)
            {
                ClearPendingUpdate();
                return new UpdateCheckResult(false, false, current, null, null);
            }

            var info = await mgr.CheckForUpdatesAsync();
            // Replaces the pending update every time, with null when the app is already up to
            // date, and always raises AvailabilityChanged.
            SetPendingUpdate(info);

            if (info is null)
                return new UpdateCheckResult(true, false, current, null, null);

            var available = info.TargetFullRelease.Version.ToString();
            return new UpdateCheckResult(true, true, current, available, null);
        }
        catch (Exception ex)
        {
            MultiboxLog.Diagnostic($"Update check failed: {ex.Message}");
            // The pending update is left as it was, so the result still reports any version found
            // by an earlier check.
            return new UpdateCheckResult(
                false,
                IsUpdateAvailable,
                current,
                PendingVersion,
                ex.Message);
        }
    }

    /// <summary>
    /// Download the pending update and restart into it.
    /// Caller should confirm with the user first — process restarts are abrupt.
    /// </summary>
    public static async Task<bool> DownloadAndApplyAsync(
        string? feedUrl,
        CancellationToken ct = default)
    {
        // Returns false without contacting the feed unless a check has found an update.
        if (_pendingUpdate is null)
            return false;

        var mgr = TryCreateManager(feedUrl);
        if (mgr is null)
            return false;

        try
        {
            await mgr.DownloadUpdatesAsync(_pendingUpdate, null, ct);
            mgr.ApplyUpdatesAndRestart(_pendingUpdate);
            return true; // process will be terminated by Velopack
        }
        catch (Exception ex)
        {
            MultiboxLog.Diagnostic($"Update apply failed: {ex.Message}");
            return false;
        }
    }

    /// <summary>True when a release feed is configured and Velopack is installed.</summary>
    public static bool CanCheckForUpdates(string? feedUrl) =>
        TryCreateManager(feedUrl) is not null;

    /// <summary>True when a feed URL is given or MULTIBOX_UPDATE_URL is set.</summary>
    public static bool IsFeedConfigured(string? feedUrl) =>
        !string.IsNullOrWhiteSpace(ResolveFeedUrl(feedUrl));

    /// <summary>
    /// Null means no feed is configured or the app is not installed; callers treat that as updates
    /// being unavailable.
    /// </summary>
    private static UpdateManager? TryCreateManager(string? feedUrl)
    {
        feedUrl = ResolveFeedUrl(feedUrl);
        if (string.IsNullOrWhiteSpace(feedUrl))
            return null;

        // Velopack only works for installed apps.
        var mgr = new UpdateManager(new SimpleWebSource(feedUrl));
        return mgr.IsInstalled ? mgr : null;
    }

    private static string? ResolveFeedUrl(string? feedUrl)
    {
        // A non-blank argument takes precedence over the environment variable. The result may
        // still be null or empty, which callers test with IsNullOrWhiteSpace.
        if (!string.IsNullOrWhiteSpace(feedUrl))
            return feedUrl.Trim();
        return Environment.GetEnvironmentVariable("MULTIBOX_UPDATE_URL")?.Trim();
    }

    private static void SetPendingUpdate(UpdateInfo? update)
    {
        // Raises the event even when the value is unchanged, unlike ClearPendingUpdate, which
        // raises it only when it actually clears an update.
        _pendingUpdate = update;
        AvailabilityChanged?.Invoke(null, EventArgs.Empty);
    }

    private static void ClearPendingUpdate()
    {
        if (_pendingUpdate is null)
            return;
        _pendingUpdate = null;
        AvailabilityChanged?.Invoke(null, EventArgs.Empty);
    }
}
