/*
 * Stand-in for MihaZupan.HttpToSocks5Proxy, which the package registry does not serve. It keeps
 * only what ProxyProbeService calls (the two constructors, ResolveHostnamesLocally and use as an
 * IWebProxy) and hands the SOCKS5 work on to .NET's own SOCKS5 client in SocketsHttpHandler: every
 * request is routed to socks5://host:port with the given login as the proxy's credentials.
 * .NET's SOCKS5 client sends host names to the proxy, so names are resolved by the proxy whatever
 * ResolveHostnamesLocally says; the flag is kept for its callers.
 */
using System.Net;

namespace MihaZupan;

public sealed class HttpToSocks5Proxy : IWebProxy
{
    private readonly Uri _proxyUri;

    public HttpToSocks5Proxy(string socks5Hostname, int socks5Port)
    {
        _proxyUri = new UriBuilder("socks5", socks5Hostname, socks5Port).Uri;
    }

    public HttpToSocks5Proxy(string socks5Hostname, int socks5Port, string username, string password)
        : this(socks5Hostname, socks5Port)
    {
        Credentials = new NetworkCredential(username, password);
    }

    public bool ResolveHostnamesLocally { get; set; }

    public ICredentials? Credentials { get; set; }

    public Uri GetProxy(Uri destination) => _proxyUri;

    public bool IsBypassed(Uri host) => false;
}
