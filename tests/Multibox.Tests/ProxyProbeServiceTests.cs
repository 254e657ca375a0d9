using System.Net.Sockets;
using System.Text;
using Xunit;

namespace Multibox.Tests;

/// <summary>
/// No probe reaches the internet: the proxies here run on 127.0.0.1, refuse the HTTPS probe and
/// answer the plain HTTP probe themselves with a fixed address.
/// </summary>
public class ProxyProbeServiceTests
{
    private const string ProbeIp = "203.0.113.9";
    private readonly ProxyProbeService _service = new();

    [Theory]
    [InlineData("", 1080, true, "", "Missing host or port")]
    [InlineData("proxy.test", 1080, false, "", "Proxy disabled")]
    [InlineData("proxy.test", 1080, true, "user", "Password missing")]
    public async Task ProbeProfile_RejectsUnusableProfiles_WithoutTraffic(string host, int port, bool enabled, string user, string summary)
    {
        var result = await _service.ProbeProfileAsync(new ProxyProfile { Host = host, Port = port, Enabled = enabled, Username = user });

        Assert.False(result.Success);
        Assert.Equal(summary, result.Summary);
        Assert.Equal("--", result.Value);
        Assert.NotNull(result.Error);
    }

    [Fact]
    public async Task Probe_WithBlankUrl_IsDirect()
    {
        var result = await _service.ProbeAsync("  ");
        Assert.Equal(ProxyProbeResult.Direct("Direct"), result);
    }

    [Fact]
    public async Task ProbeProfile_ReportsUnreachableProxy()
    {
        var listener = TestSetup.StartLoopbackListener();
        var port = TestSetup.PortOf(listener);
        listener.Stop();

        var result = await _service.ProbeProfileAsync(new ProxyProfile { Host = "127.0.0.1", Port = port });

        Assert.False(result.Success);
        Assert.StartsWith("Unreachable · ", result.Summary);
    }

    [Fact]
    public async Task ProbeProfile_ThroughHttpProxy_ReadsTheIp()
    {
        var requests = new List<string>();
        var listener = TestSetup.StartLoopbackListener();
        using var cts = new CancellationTokenSource();
        var server = ServeAsync(listener, async stream =>
        {
            var head = await ReadHeadAsync(stream);
            lock (requests)
                requests.Add(head.Split("\r\n")[0]);
            if (head.StartsWith("CONNECT "))
                await WriteAsync(stream, "HTTP/1.1 502 Bad Gateway\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
            else
                await WriteIpAsync(stream);
        }, cts.Token);

        var profile = new ProxyProfile { Scheme = ProxyScheme.Http, Host = "127.0.0.1", Port = TestSetup.PortOf(listener) };
        var result = await _service.ProbeProfileAsync(profile);
        cts.Cancel();
        listener.Stop();

        Assert.True(result.Success, result.Error);
        Assert.Equal(ProbeIp, result.Value);
        Assert.Matches(@"^OK · \d+(ms|\.\ds) · 203\.0\.113\.9 \(http\)$", result.Summary);
        Assert.Contains(requests, line => line.StartsWith("GET http://api.ipify.org/"));
    }

    [Fact]
    public async Task ProbeProfile_ThroughSocks5Proxy_WithLogin()
    {
        var seen = new List<string>();
        var listener = TestSetup.StartLoopbackListener();
        using var cts = new CancellationTokenSource();
        var server = ServeAsync(listener, async stream =>
        {
            var greeting = await ReadExactAsync(stream, 2);
            var methods = await ReadExactAsync(stream, greeting[1]);
            if (!methods.Contains((byte)2))
            {
                await stream.WriteAsync(new byte[] { 5, 0xFF });
                return;
            }

            await stream.WriteAsync(new byte[] { 5, 2 });
            var user = Encoding.ASCII.GetString(await ReadExactAsync(stream, (await ReadExactAsync(stream, 2))[1]));
            var password = Encoding.ASCII.GetString(await ReadExactAsync(stream, (await ReadExactAsync(stream, 1))[0]));
            await stream.WriteAsync(new byte[] { 1, 0 });

            var request = await ReadExactAsync(stream, 4);
            var address = request[3] switch
            {
                3 => Encoding.ASCII.GetString(await ReadExactAsync(stream, (await ReadExactAsync(stream, 1))[0])),
                4 => "ipv6:" + Convert.ToHexString(await ReadExactAsync(stream, 16)),
                _ => "ipv4:" + Convert.ToHexString(await ReadExactAsync(stream, 4)),
            };
            var portBytes = await ReadExactAsync(stream, 2);
            var port = portBytes[0] << 8 | portBytes[1];
            lock (seen)
                seen.Add($"{user}:{password}@{address}:{port}");

            // 0x05 is "connection refused"; the probe's HTTPS attempt is refused this way.
            var reply = port == 80 ? (byte)0 : (byte)5;
            await stream.WriteAsync(new byte[] { 5, reply, 0, 1, 127, 0, 0, 1, 0, 0 });
            if (reply == 0)
            {
                await ReadHeadAsync(stream);
                await WriteIpAsync(stream);
            }
        }, cts.Token);

        var profile = new ProxyProfile { Host = "127.0.0.1", Port = TestSetup.PortOf(listener), Username = "user", Password = "p@ss" };
        var result = await _service.ProbeProfileAsync(profile);
        cts.Cancel();
        listener.Stop();

        Assert.True(result.Success, result.Error);
        Assert.EndsWith($" · {ProbeIp} (socks5h)", result.Summary);
        Assert.Equal(["user:p@ss@api.ipify.org:443", "user:p@ss@api.ipify.org:80"], seen);
    }

    private static async Task ServeAsync(TcpListener listener, Func<NetworkStream, Task> handle, CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            TcpClient client;
            try
            {
                client = await listener.AcceptTcpClientAsync(token);
            }
            catch (Exception)
            {
                return;
            }

            _ = Task.Run(async () =>
            {
                using (client)
                {
                    try
                    {
                        await handle(client.GetStream());
                    }
                    catch (Exception)
                    {
                        // The probe's own reachability check connects and closes without a word.
                    }
                }
            });
        }
    }

    private static async Task<byte[]> ReadExactAsync(NetworkStream stream, int count)
    {
        var buffer = new byte[count];
        await stream.ReadExactlyAsync(buffer);
        return buffer;
    }

    private static async Task<string> ReadHeadAsync(NetworkStream stream)
    {
        var head = new StringBuilder();
        while (!head.ToString().EndsWith("\r\n\r\n"))
            head.Append((char)(await ReadExactAsync(stream, 1))[0]);
        return head.ToString();
    }

    private static Task WriteIpAsync(NetworkStream stream) =>
        WriteAsync(stream, $"HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: {ProbeIp.Length + 1}\r\nConnection: close\r\n\r\n{ProbeIp}\n");

    private static async Task WriteAsync(NetworkStream stream, string text) =>
        await stream.WriteAsync(Encoding.ASCII.GetBytes(text));
}
