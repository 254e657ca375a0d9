/*
 * Keeps all app data of the test run in a temporary folder: LocalApplicationData resolves through
 * XDG_DATA_HOME here, and MultiboxPaths reads it on every call. Tests share that folder and the
 * config in it, so they run one at a time.
 */
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Multibox.Tests;

internal static class TestSetup
{
    [ModuleInitializer]
    internal static void UseTemporaryAppData()
    {
        var root = Path.Combine(Path.GetTempPath(), "multibox-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(root);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", root);
    }

    /// <summary>Starts a listener on 127.0.0.1 at a free port.</summary>
    public static TcpListener StartLoopbackListener()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return listener;
    }

    public static int PortOf(TcpListener listener) => ((IPEndPoint)listener.LocalEndpoint).Port;

    public static void DeleteConfig()
    {
        if (File.Exists(MultiboxPaths.DefaultConfigPath))
            File.Delete(MultiboxPaths.DefaultConfigPath);
    }
}
