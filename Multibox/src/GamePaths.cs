/*
 * Fixed names of the game's install: the files a valid install folder holds, and each edition's
 * display name.
 */
namespace Multibox;

public static class GamePaths
{
    public const string ExecutableName = "PathOfExile.exe";
    public const string ContentFileName = "Content.ggpk";

    public static string EditionLabel(GameEdition edition) => edition switch
    {
        GameEdition.PathOfExile2 => "Path of Exile 2",
        _ => "Path of Exile",
    };
}
