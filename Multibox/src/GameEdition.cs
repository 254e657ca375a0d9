/*
 * The game editions a client install can belong to; AppConfig.ActiveGameEdition picks one.
 */
namespace Multibox;

public enum GameEdition
{
    PathOfExile,
    PathOfExile2,
}
