/*
 * Rewrites a process's environment so it inherits only the given proxy: every proxy variable is
 * cleared first, then all are set in both letter cases when a URL is given.
 */
using System.Diagnostics;

namespace Multibox;

public static class ProxyLaunchApplier
{
    private static readonly string[] ProxyEnvKeys =
    [
        "ALL_PROXY",
        "HTTP_PROXY",
        "HTTPS_PROXY",
        "all_proxy",
        "http_proxy",
        "https_proxy",
    ];

    public static void Apply(ProcessStartInfo startInfo, string proxyUrl)
    {
        foreach (var key in ProxyEnvKeys)
            startInfo.Environment.Remove(key);

        startInfo.Environment.Remove("NO_PROXY");
        startInfo.Environment.Remove("no_proxy");

        // A blank URL leaves the process with no proxy variables at all, not the inherited ones.
        if (string.IsNullOrWhiteSpace(proxyUrl))
            return;

        proxyUrl = proxyUrl.Trim();
        foreach (var key in ProxyEnvKeys)
            startInfo.Environment[key] = proxyUrl;

        startInfo.Environment["NO_PROXY"] = "localhost,127.0.0.1";
        startInfo.Environment["no_proxy"] = "localhost,127.0.0.1";
    }
}
