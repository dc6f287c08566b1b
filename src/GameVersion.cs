/// <summary>
/// Exposes the game's version number as one compile-time string constant.
/// </summary>
public static class GameVersion
{
    public const string VERSION = "0.2.7";
}
