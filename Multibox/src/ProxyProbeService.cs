using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using MihaZupan;

namespace Multibox;

public sealed class ProxyProbeService
{
    /// <summary>
    /// Both point to the same service; GetProbeIpAsync tries HTTPS first and falls back to plain
    /// HTTP.
    /// </summary>
    private static readonly Uri ProbeUriHttps = new("https://api.ipify.org");
    private static readonly Uri ProbeUriHttp = new("http://api.ipify.org");

    /// <summary>
    /// Rejects unusable profiles without any network traffic, in this order: no endpoint, disabled,
    /// username without password; a profile failing several checks reports only the first.
    /// </summary>
    public Task<ProxyProbeResult> ProbeProfileAsync(ProxyProfile profile, CancellationToken cancellationToken = default)
    {
        if (!profile.HasEndpoint)
            return Task.FromResult(ProxyProbeResult.Fail("Missing host or port"));
        if (!profile.Enabled)
            return Task.FromResult(ProxyProbeResult.Fail("Proxy disabled"));
        if (!string.IsNullOrEmpty(profile.Username) && string.IsNullOrEmpty(profile.Password))
            return Task.FromResult(ProxyProbeResult.Fail("Password missing", "Edit the proxy and enter the password again."));

        return ProbeProfileCoreAsync(profile, cancellationToken);
    }

    /// <summary>
    /// A blank URL counts as a direct connection and succeeds with Value "Direct". When a profile
    /// is given, proxyUrl is not used and the checks in ProbeProfileAsync are skipped.
    /// </summary>
    public async Task<ProxyProbeResult> ProbeAsync(string proxyUrl, CancellationToken cancellationToken = default, ProxyProfile? profile = null)
    {
        if (string.IsNullOrWhiteSpace(proxyUrl))
            return ProxyProbeResult.Direct("Direct");

        if (profile is not null)
            return await ProbeProfileCoreAsync(profile, cancellationToken);

        var sw = Stopwatch.StartNew();
        try
        {
            // new Uri throws on a malformed URL; the catch below turns that into a failed result
            // like any network error.
            using var handler = CreateHandlerFromUrl(proxyUrl);
            var ip = await GetProbeIpAsync(handler, cancellationToken);
            sw.Stop();
            return ProxyProbeResult.Ok(ip, sw.Elapsed);
        }
        catch (Exception ex)
        {
            sw.Stop();
            return ProxyProbeResult.Fail($"HTTP failed · {FormatMs(sw.Elapsed)}", ex.Message);
        }
    }

    private async Task<ProxyProbeResult> ProbeProfileCoreAsync(ProxyProfile profile, CancellationToken cancellationToken)
    {
        // The stopwatch is restarted before each later attempt, so a reported time covers only the
        // attempt that produced the result.
        var sw = Stopwatch.StartNew();
        try
        {
            using var tcp = new TcpClient();
            // The 8-second limit covers only this TCP connect; the caller's token can still cancel
            // it sooner.
            using var connectCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            connectCts.CancelAfter(TimeSpan.FromSeconds(8));
            await tcp.ConnectAsync(profile.Host, profile.Port, connectCts.Token);
        }
        catch (Exception ex)
        {
            sw.Stop();
            return ProxyProbeResult.Fail($"Unreachable · {FormatMs(sw.Elapsed)}", ex.Message);
        }

        // Holds the error of the latest failed attempt for the detail of the final failure.
        string? lastError = null;

        if (profile.Scheme == ProxyScheme.Http)
        {
            sw.Restart();
            var httpResult = await TryWebProxyAsync(CreateHttpWebProxy(profile), "http", sw, cancellationToken);
            if (httpResult.Success)
                return httpResult;
            lastError = httpResult.Error;
        }
        else
        {
            // ResolveHostnamesLocally false leaves name lookup to the proxy, hence the socks5h
            // label; the second pass resolves names locally.
            foreach (var (resolveLocal, label) in new[] { (false, "socks5h"), (true, "socks5") })
            {
                sw.Restart();
                var result = await TryWebProxyAsync(CreateSocksProxy(profile, resolveLocal), label, sw, cancellationToken);
                if (result.Success)
                    return result;
                lastError = result.Error ?? lastError;
            }

            foreach (var scheme in new[] { ProxyScheme.Socks5h, ProxyScheme.Socks5 })
            {
                sw.Restart();
                var webResult = await TryWebProxyAsync(CreateNativeWebProxy(profile, scheme), SchemeLabel(scheme), sw, cancellationToken);
                if (webResult.Success)
                    return webResult;
                lastError = webResult.Error ?? lastError;
            }
        }

        return ProxyProbeResult.Fail($"HTTP failed · {FormatMs(sw.Elapsed)}", lastError ?? "Unknown error");
    }

    private static async Task<ProxyProbeResult> TryWebProxyAsync(
        IWebProxy webProxy,
        string label,
        Stopwatch sw,
        CancellationToken cancellationToken)
    {
        try
        {
            using var handler = CreateHandler(webProxy);
            var ip = await GetProbeIpAsync(handler, cancellationToken);
            sw.Stop();
            var summary = string.IsNullOrEmpty(label)
                ? $"OK · {FormatMs(sw.Elapsed)} · {ip}"
                : $"OK · {FormatMs(sw.Elapsed)} · {ip} ({label})";
            return new ProxyProbeResult(true, ip, null, summary);
        }
        catch (Exception ex)
        {
            sw.Stop();
            return ProxyProbeResult.Fail("", ex.Message);
        }
    }

    /// <summary>
    /// Returns the first non-blank trimmed body, trying HTTPS then HTTP; if both fail it throws the
    /// last error, so the HTTPS error is not reported.
    /// </summary>
    private static async Task<string> GetProbeIpAsync(HttpMessageHandler handler, CancellationToken cancellationToken)
    {
        // The handler is owned and disposed by the caller. The 15-second timeout applies to each
        // request, so a fully failing probe can spend about 30 seconds here.
        using var client = new HttpClient(handler, disposeHandler: false) { Timeout = TimeSpan.FromSeconds(15) };
        Exception? lastIpError = null;
        foreach (var probeUri in new[] { ProbeUriHttps, ProbeUriHttp })
        {
            try
            {
                var ip = (await client.GetStringAsync(probeUri, cancellationToken)).Trim();
                if (!string.IsNullOrWhiteSpace(ip))
                    return ip;
                lastIpError = new InvalidOperationException("Empty response");
            }
            catch (Exception ex)
            {
                lastIpError = ex;
            }
        }

        throw lastIpError ?? new InvalidOperationException("Probe failed");
    }

    private static HttpToSocks5Proxy CreateSocksProxy(ProxyProfile profile, bool resolveLocal)
    {
        var proxy = HasAuth(profile)
            ? new HttpToSocks5Proxy(profile.Host, profile.Port, profile.Username, profile.Password)
            : new HttpToSocks5Proxy(profile.Host, profile.Port);
        proxy.ResolveHostnamesLocally = resolveLocal;
        return proxy;
    }

    private static WebProxy CreateHttpWebProxy(ProxyProfile profile)
    {
        var proxy = new WebProxy(new Uri($"http://{profile.Host}:{profile.Port}"));
        if (HasAuth(profile))
            proxy.Credentials = new NetworkCredential(profile.Username, profile.Password);
        return proxy;
    }

    private static WebProxy CreateNativeWebProxy(ProxyProfile profile, ProxyScheme scheme)
    {
        var proxy = new WebProxy(BuildProxyUri(profile, scheme));
        if (HasAuth(profile))
            proxy.Credentials = new NetworkCredential(profile.Username, profile.Password);
        return proxy;
    }

    private static SocketsHttpHandler CreateHandler(IWebProxy proxy)
    {
        return new SocketsHttpHandler
        {
            Proxy = proxy,
            UseProxy = true,
            ConnectTimeout = TimeSpan.FromSeconds(12),
        };
    }

    /// <summary>
    /// Credentials come from the URL's user info, split at the first colon and unescaped, matching
    /// ProxyProfile.BuildUrl. For example "a%40b:p%3Aw" gives user "a@b" and password "p:w"; user
    /// info without a colon gets an empty password.
    /// </summary>
    private static SocketsHttpHandler CreateHandlerFromUrl(string proxyUrl)
    {
        var uri = new Uri(proxyUrl);
        var proxy = new WebProxy(uri);
        if (!string.IsNullOrEmpty(uri.UserInfo))
        {
            var parts = uri.UserInfo.Split(':', 2);
            proxy.Credentials = new NetworkCredential(
                Uri.UnescapeDataString(parts[0]),
                parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "");
        }

        return CreateHandler(proxy);
    }

    private static Uri BuildProxyUri(ProxyProfile profile, ProxyScheme scheme)
    {
        var prefix = scheme switch
        {
            ProxyScheme.Socks5 => "socks5://",
            ProxyScheme.Http => "http://",
            _ => "socks5h://",
        };

        return new Uri($"{prefix}{profile.Host}:{profile.Port}");
    }

    /// <summary>
    /// Credentials are attached only when both parts are non-empty; ProbeProfileAsync rejects a
    /// username without a password before any proxy is built.
    /// </summary>
    private static bool HasAuth(ProxyProfile profile) =>
        !string.IsNullOrEmpty(profile.Username) && !string.IsNullOrEmpty(profile.Password);

    private static string SchemeLabel(ProxyScheme scheme) => scheme switch
    {
        ProxyScheme.Socks5 => "socks5",
        ProxyScheme.Http => "http",
        _ => "socks5h",
    };

    /// <summary>
    /// Examples: 850 ms gives "850ms"; 1234 ms gives "1.2s".
    /// </summary>
    private static string FormatMs(TimeSpan elapsed) =>
        elapsed.TotalSeconds >= 1
            ? $"{elapsed.TotalSeconds:0.0}s"
            : $"{elapsed.TotalMilliseconds:0}ms";
}

/// <summary>
/// Value holds the IP, a direct label, or "--" on failure; Error is null only on success.
/// </summary>
public readonly record struct ProxyProbeResult(bool Success, string Value, string? Error, string Summary)
{
    public static ProxyProbeResult Ok(string ip, TimeSpan elapsed) =>
        new(true, ip, null, $"OK · {FormatMs(elapsed)} · {ip}");

    public static ProxyProbeResult Direct(string label) => new(true, label, null, label);

    /// <summary>
    /// Without a detail, the summary doubles as Error, so a failure never has a null Error.
    /// </summary>
    public static ProxyProbeResult Fail(string summary, string? detail = null) =>
        new(false, "--", detail ?? summary, summary);

    private static string FormatMs(TimeSpan elapsed) =>
        elapsed.TotalSeconds >= 1
            ? $"{elapsed.TotalSeconds:0.0}s"
            : $"{elapsed.TotalMilliseconds:0}ms";
}
