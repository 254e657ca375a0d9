/*
 * How a proxy is spoken to: SOCKS5 with names resolved by the proxy (socks5h), SOCKS5 with names
 * resolved locally, or plain HTTP.
 */
namespace Multibox;

public enum ProxyScheme
{
    Socks5h,
    Socks5,
    Http,
}
