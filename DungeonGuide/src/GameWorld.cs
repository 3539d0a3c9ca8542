namespace DungeonGuide;

/// <summary>The id of the world the game has loaded; null while no world is loaded.</summary>
internal static class GameWorld
{
    public static long? Id => ZNet.instance ? ZNet.instance.GetWorldUID() : null;
}
