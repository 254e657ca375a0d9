/*
 * Reports whether stored license state counts as licensed, and writes or clears that state in
 * AppConfig. IsLicensed runs its checks in a fixed order: an environment override, then token
 * presence, hard expiry, and finally the age of the last validation against OfflineGrace. The
 * first check that fails sets reason. StoreActivation and Clear change the config fields and then
 * save them, and UnprotectToken reads the stored token back through SecretProtector.
 */
using System;

namespace Multibox;

/// <summary>
/// Decides whether the current license state counts as licensed.
/// </summary>
public static class LicenseGate
{
    /// <summary>
    /// Clients must re-validate within this window, or the license is treated as stale.
    /// </summary>
    public static readonly TimeSpan OfflineGrace = TimeSpan.FromHours(72);

    /// <summary>
    /// Reason stays empty on success; for example, a future expiry with validation 73 hours ago
    /// yields "stale".
    /// </summary>
    public static bool IsLicensed(AppConfig config, out string reason)
    {
        reason = "";
        // Only the exact string "1" bypasses every check, because the comparison is ordinal;
        // "true" or " 1" does not.
        if (string.Equals(Environment.GetEnvironmentVariable("MULTIBOX_SKIP_LICENSE"), "1", StringComparison.Ordinal))
        {
            return true;
        }

        if (string.IsNullOrWhiteSpace(config.LicenseTokenProtected))
        {
            reason = "missing";
            return false;
        }

        // A null LicenseValidUntil skips this check, so no hard expiry applies.
        if (config.LicenseValidUntil is { } validUntil && validUntil.UtcDateTime < DateTime.UtcNow)
        {
            reason = "expired";
            return false;
        }

        // Missing validation time fails as "never-validated" even when token and expiry pass.
        if (config.LicenseLastValidatedAt is { } last)
        {
            if (DateTimeOffset.UtcNow - last > OfflineGrace)
            {
                reason = "stale";
                return false;
            }
        }
        else
        {
            reason = "never-validated";
            return false;
        }

        return true;
    }

    public static string? UnprotectToken(AppConfig config)
    {
        if (string.IsNullOrWhiteSpace(config.LicenseTokenProtected))
        {
            return null;
        }

        // Any exception from Unprotect becomes null, so callers see an unreadable token the same
        // as a missing one.
        try
        {
            return SecretProtector.Unprotect(config.LicenseTokenProtected);
        }
        catch
        {
            return null;
        }
    }

    public static void StoreActivation(AppConfig config, string token, DateTimeOffset validUntil, string? masked, string? machineId)
    {
        config.LicenseTokenProtected = SecretProtector.Protect(token);
        config.LicenseValidUntil = validUntil;
        // Stamping now restarts the 72-hour offline grace window.
        config.LicenseLastValidatedAt = DateTimeOffset.UtcNow;
        config.LicenseKeyMasked = masked;
        config.LicenseMachineId = machineId;
        config.Save();
    }

    public static void Clear(AppConfig config)
    {
        config.LicenseTokenProtected = null;
        config.LicenseValidUntil = null;
        config.LicenseLastValidatedAt = null;
        config.LicenseKeyMasked = null;
        config.Save();
    }
}
