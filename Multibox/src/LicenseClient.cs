/*
 * Talks to the licence server. ActivateAsync posts the product key and this machine's id as JSON
 * to {base}/activate and reads the server's answer: on success a token with its expiry, else the
 * server's error text. A server that cannot be reached surfaces as HttpRequestException.
 */
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Multibox.Core.Helpers;

/// <summary>The server's answer to an activation; Error is set when Success is false.</summary>
public sealed record LicenseActivationResult(
    bool Success,
    string? Token,
    DateTimeOffset? ValidUntil,
    string? KeyMasked,
    string? Error);

public sealed class LicenseClient
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
    private readonly Uri _activateUri;

    public LicenseClient(string baseUrl)
    {
        _activateUri = new Uri(baseUrl.TrimEnd('/') + "/activate");
    }

    /// <summary>
    /// A hash of the machine's name: the same on every call on one machine, and it does not reveal
    /// the name itself.
    /// </summary>
    public static string GetStableMachineId()
    {
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName.ToUpperInvariant()));
        return Convert.ToHexString(hash, 0, 16);
    }

    /// <summary>
    /// A refusal, with any HTTP status, comes back as the server sent it, Success false with its
    /// error; an answer that is not the server's JSON gives the HTTP status as the error.
    /// </summary>
    public async Task<LicenseActivationResult> ActivateAsync(string key, string machineId, CancellationToken cancellationToken = default)
    {
        using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        using var response = await http.PostAsJsonAsync(_activateUri, new { key, machineId }, JsonOptions, cancellationToken);
        LicenseActivationResult? result = null;
        try
        {
            result = await response.Content.ReadFromJsonAsync<LicenseActivationResult>(JsonOptions, cancellationToken);
        }
        catch (JsonException)
        {
        }

        return result ?? new LicenseActivationResult(false, null, null, null, $"HTTP {(int)response.StatusCode} {response.ReasonPhrase}");
    }
}
