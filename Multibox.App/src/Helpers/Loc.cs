/*
 * Gives every visible text of the app in the chosen language. The texts come from the string
 * tables Strings/en-US.json and Strings/ru-RU.json beside the app, read at run time; English is
 * used until SetCulture picks another table. A key missing from the table comes back as itself.
 */
using System.Globalization;
using System.Text.Json;

namespace Multibox.App.Helpers;

public static class Loc
{
    private static CultureInfo _culture = CultureInfo.GetCultureInfo(LanguageHelper.English);
    private static Dictionary<string, string> _strings = LoadTable(LanguageHelper.English);

    public static void SetCulture(string cultureName)
    {
        _strings = LoadTable(cultureName);
        _culture = CultureInfo.GetCultureInfo(cultureName);
    }

    public static string Get(string key) => _strings.TryGetValue(key, out var text) ? text : key;

    public static string Format(string key, params object?[] args) => string.Format(_culture, Get(key), args);

    private static Dictionary<string, string> LoadTable(string cultureName)
    {
        var path = Path.Combine(AppContext.BaseDirectory, "Strings", cultureName + ".json");
        return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? [];
    }
}
