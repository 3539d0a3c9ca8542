/*
 * Reflection lists GuideText's non-public string properties. The test checks that each reads as
 * non-empty text in English and under a Czech language provider, and that the Czech resource set
 * has its own entry for each.
 */
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using Xunit;

namespace DungeonGuide.Tests;

public class GuideTextTests
{
    [Fact]
    public void EveryPropertyReadsInEnglishAndInCzech()
    {
        var keys = typeof(GuideText).GetProperties(BindingFlags.Instance | BindingFlags.NonPublic)
            .Where(p => p.PropertyType == typeof(string) && p.Name != nameof(GuideText.SelectedLanguage)).ToList();
        Assert.True(keys.Count > 80);
        var english = new GuideText();
        var czech = new GuideText(() => "czech");
        var czechSet = new ResourceManager("DungeonGuide.Domain.Content.Strings", typeof(GuideText).Assembly)
            .GetResourceSet(CultureInfo.GetCultureInfo("cs"), true, false);
        foreach (var key in keys)
        {
            Assert.False(string.IsNullOrEmpty((string)key.GetValue(english)), key.Name);
            Assert.False(string.IsNullOrEmpty((string)key.GetValue(czech)), key.Name);
            Assert.NotNull(czechSet.GetString(key.Name));
        }
        // ChestPrefix carries its trailing space, so appending 3 gives Chest 3.
        Assert.Equal("Chest 3", english.ChestPrefix + 3);
        Assert.Equal("Truhla 3", czech.ChestPrefix + 3);
        Assert.Equal("Ano", czech.Yes);
    }
}
