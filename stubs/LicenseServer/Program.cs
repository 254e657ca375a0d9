/*
 * Stand-in for the vendor's licence server, which cannot be had here. It listens on the URL given
 * on its command line (default http://localhost:5080/, where AppConfig.LicenseApiBaseUrl points)
 * and answers every activation that LicenseClient posts to /activate with a refusal and an error
 * text. It never issues a token, for any key, so the licence gate stays closed.
 *   dotnet run --project stubs/LicenseServer -- http://localhost:5080/
 */
using System.Net;
using System.Text.Json;

namespace Multibox.Stubs.LicenseServer;

public static class Program
{
    public const string RefusalText = "Activation refused: this licence server stand-in issues no licences.";

    public static async Task Main(string[] args)
    {
        var prefix = args.Length > 0 ? args[0] : "http://localhost:5080/";
        using var listener = Start(prefix);
        Console.WriteLine($"Licence server stand-in listening on {prefix} (refuses every activation)");
        await ServeAsync(listener);
    }

    public static HttpListener Start(string prefix)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix.EndsWith('/') ? prefix : prefix + "/");
        listener.Start();
        return listener;
    }

    /// <summary>Answers requests until the listener is stopped.</summary>
    public static async Task ServeAsync(HttpListener listener)
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception) when (!listener.IsListening)
            {
                return;
            }

            Refuse(context);
        }
    }

    private static void Refuse(HttpListenerContext context)
    {
        var body = JsonSerializer.SerializeToUtf8Bytes(new { success = false, error = RefusalText });
        var response = context.Response;
        response.StatusCode = context.Request.Url?.AbsolutePath.TrimEnd('/') == "/activate"
            ? (int)HttpStatusCode.Forbidden
            : (int)HttpStatusCode.NotFound;
        response.ContentType = "application/json; charset=utf-8";
        response.ContentLength64 = body.Length;
        response.OutputStream.Write(body);
        response.Close();
    }
}
