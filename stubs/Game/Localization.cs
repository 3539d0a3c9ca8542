// Stand-in for the game's Localization (not the real game): the selected language and the translation of "$word" tokens.
using System.Collections.Generic;
using System.Text.RegularExpressions;

public partial class Localization
{
    public static Localization instance { get; set; } = new Localization();
    private readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();
    private string m_language = "English";

    public string GetSelectedLanguage() => m_language;
    public void SetLanguage(string language) => m_language = language;

    /// <summary>Replaces each known "$word" with its translation; unknown words stay as written.</summary>
    public string Localize(string text) =>
        text == null ? null : Regex.Replace(text, @"\$(\w+)", m => m_translations.TryGetValue(m.Groups[1].Value, out var word) ? word : m.Value);
}
