/*
 * The app's settings, kept as one JSON file at MultiboxPaths.DefaultConfigPath: licence state,
 * language, the licence server's address, the game install folders, and the proxies with their
 * slot bindings. Proxy passwords are protected through SecretProtector on disk only: Save writes
 * them protected and leaves the profiles in memory readable, and Load gives them back readable.
 */
using System.Text.Json;

namespace Multibox;

public sealed class AppConfig
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    public string? LicenseTokenProtected { get; set; }
    public DateTimeOffset? LicenseValidUntil { get; set; }
    public DateTimeOffset? LicenseLastValidatedAt { get; set; }
    public string? LicenseKeyMasked { get; set; }
    public string? LicenseMachineId { get; set; }

    /// <summary>"system", "en-US" or "ru-RU"; see LanguageHelper.ResolveCulture.</summary>
    public string Language { get; set; } = "system";

    /// <summary>
    /// Base address of the licence server. The default points at the licence-server stand-in
    /// (stubs/LicenseServer) on this machine.
    /// </summary>
    public string LicenseApiBaseUrl { get; set; } = "http://localhost:5080";

    public GameEdition ActiveGameEdition { get; set; }

    /// <summary>Global game folder, the picker's last fallback start folder.</summary>
    public string? GameDirectory { get; set; }

    /// <summary>Install folder of each client install, by GameClientCatalog id.</summary>
    public Dictionary<string, string> ClientPaths { get; set; } = [];

    public List<ProxyProfile> Proxies { get; set; } = [];
    public List<SlotProxyBinding> SlotProxies { get; set; } = [];

    public static AppConfig Load()
    {
        var path = MultiboxPaths.DefaultConfigPath;
        if (!File.Exists(path))
            return new AppConfig();

        var config = JsonSerializer.Deserialize<AppConfig>(File.ReadAllText(path), JsonOptions) ?? new AppConfig();
        foreach (var proxy in config.Proxies)
        {
            try
            {
                proxy.UnprotectStoredPassword();
            }
            catch
            {
                // A password protected for another user or machine cannot be read back; it is
                // dropped, and probing the proxy then asks for it again.
                proxy.Password = "";
            }
        }

        return config;
    }

    public void Save()
    {
        MultiboxPaths.EnsureDirectories();
        foreach (var proxy in Proxies)
            proxy.ProtectStoredPassword();
        try
        {
            File.WriteAllText(MultiboxPaths.DefaultConfigPath, JsonSerializer.Serialize(this, JsonOptions));
        }
        finally
        {
            foreach (var proxy in Proxies)
                proxy.UnprotectStoredPassword();
        }
    }
}
