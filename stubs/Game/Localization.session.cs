// Stand-in for the game's Localization (not the real game): the language the player selected.
public partial class Localization
{
    private string m_selectedLanguage = "English";

    public string GetSelectedLanguage() => m_selectedLanguage;
    public void SetLanguage(string language) => m_selectedLanguage = language;
}
