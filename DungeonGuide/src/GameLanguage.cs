namespace DungeonGuide;

/// <summary>The language selected in the game, read on every call so a switch applies at once.</summary>
internal sealed class GameLanguage
{
    public string Current() => Localization.instance != null ? Localization.instance.GetSelectedLanguage() : null;
}
