/*
 * Holds one proxy's endpoint, login, enabled flag and last probe outcome as a JSON-serialized
 * object; the JsonIgnore properties are computed and never stored. Normalize tidies edited or
 * loaded values, BuildUrl turns the profile into a proxy URL, and the two password methods rewrite
 * Password in place through SecretProtector.
 */
using System.Text.Json.Serialization;

namespace Multibox;

public sealed class ProxyProfile
{
    /// <summary>
    /// 32 hex digits without dashes, from the "N" format.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Label { get; set; } = "";
    public ProxyScheme Scheme { get; set; }
    public string Host { get; set; } = "";
    public int Port { get; set; }
    public string Username { get; set; } = "";
    public string Password { get; set; } = "";
    public bool Enabled { get; set; } = true;
    public DateTimeOffset? LastProbeUtc { get; set; }
    public string LastProbeSummary { get; set; } = "";
    public string LastProbeDetail { get; set; } = "";
    public bool? LastProbeOk { get; set; }

    public void ApplyProbeResult(ProxyProbeResult result)
    {
        LastProbeUtc = DateTimeOffset.UtcNow;
        LastProbeOk = result.Success;
        LastProbeSummary = result.Summary;
        // Error is null on success, so a passing probe clears any earlier detail.
        LastProbeDetail = result.Error ?? "";
    }

    [JsonIgnore]
    public string StoredProbeSummary => LastProbeSummary ?? "";

    [JsonIgnore]
    public string StoredProbeDetail => LastProbeDetail;

    public void Normalize()
    {
        if (string.IsNullOrWhiteSpace(Id))
            Id = Guid.NewGuid().ToString("N");

        Label = Label.Trim();
        Host = Host.Trim();
        Username = Username.Trim();
        Password = Password.Trim();
        LastProbeSummary = SanitizeProbeText(LastProbeSummary);
        LastProbeDetail = SanitizeProbeText(LastProbeDetail);
        // Out-of-range ports become 0 or 65535; a port of 0 leaves HasEndpoint false.
        Port = Math.Clamp(Port, 0, 65535);
        if (string.IsNullOrWhiteSpace(Label))
            Label = string.IsNullOrWhiteSpace(Host) ? "Proxy" : $"{Host}:{Port}";
    }

    /// <summary>
    /// Keeps only the text before the first backslash, trimmed and cut to 240 characters; for
    /// example "Timeout \ at X" becomes "Timeout".
    /// </summary>
    private static string SanitizeProbeText(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return "";

        value = value.Trim();
        var stackIndex = value.IndexOf('\\');
        if (stackIndex >= 0)
            value = value[..stackIndex].TrimEnd();

        if (value.Length > 240)
            value = value[..240];

        return value;
    }

    public bool HasEndpoint => !string.IsNullOrWhiteSpace(Host) && Port is > 0 and <= 65535;

    public string SchemePrefix => Scheme switch
    {
        ProxyScheme.Socks5 => "socks5://",
        ProxyScheme.Http => "http://",
        _ => "socks5h://",
    };

    public string BuildUrl()
    {
        if (!HasEndpoint)
            return "";

        var userInfo = "";
        if (!string.IsNullOrEmpty(Username) || !string.IsNullOrEmpty(Password))
            userInfo = Uri.EscapeDataString(Username) + ":" + Uri.EscapeDataString(Password) + "@";

        return $"{SchemePrefix}{userInfo}{Host}:{Port}";
    }

    public string DisplayLabel()
    {
        if (!HasEndpoint)
            return "Direct";
        if (!string.IsNullOrEmpty(Username))
            return $"{Host}:{Port} ({Username})";
        return $"{Host}:{Port}";
    }

    public static ProxyProfile CreateDefault(string? label = null) => new()
    {
        Label = label ?? "New proxy",
        Scheme = ProxyScheme.Socks5h,
        Port = 1080,
    };

    internal void ProtectStoredPassword()
    {
        // Empty passwords are left as they are, so SecretProtector is never given an empty string.
        if (string.IsNullOrEmpty(Password))
            return;

        Password = SecretProtector.Protect(Password);
    }

    internal void UnprotectStoredPassword()
    {
        if (string.IsNullOrEmpty(Password))
            return;

        Password = SecretProtector.Unprotect(Password);
    }
}
