/*
 * Maps a stored language preference to one of two supported culture names and hands it to the
 * localizer.
 */
using System.Globalization;

namespace Multibox.App.Helpers;

public static class LanguageHelper
{
    public const string System = "system";
    public const string English = "en-US";
    public const string Russian = "ru-RU";

    /// <summary>
    /// An exact en-US or ru-RU match wins, ignoring case. Anything else, including "system", null
    /// or an unknown code, follows the OS UI culture: Russian if it is Russian, otherwise English.
    /// </summary>
    public static string ResolveCulture(string? preference)
    {
        if (string.Equals(preference, English, StringComparison.OrdinalIgnoreCase))
            return English;

        if (string.Equals(preference, Russian, StringComparison.OrdinalIgnoreCase))
            return Russian;

        var ui = CultureInfo.CurrentUICulture;
        if (ui.TwoLetterISOLanguageName.Equals("ru", StringComparison.OrdinalIgnoreCase) ||
            ui.Name.StartsWith("ru", StringComparison.OrdinalIgnoreCase))
            return Russian;

        return English;
    }

    public static void ApplyFromConfig(AppConfig config) => Loc.SetCulture(ResolveCulture(config.Language));
}
