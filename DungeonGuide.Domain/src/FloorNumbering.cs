using System;
using System.Collections.Generic;

namespace DungeonGuide {
  /// <summary>Converts sorted floors into player-facing labels relative to the entrance floor.</summary>
  public sealed class FloorNumbering {
    private readonly GuideText _text;

    /// <summary>Selects the player's supported wording language.</summary>
    public FloorNumbering(Func<string> selectedLanguage=null) { _text=new GuideText(selectedLanguage); }

    /// <summary>Returns the presentation label for one floor.</summary>
    public string Label(IReadOnlyList<float> levels, int floor, float? entranceHeight) {
      if (levels.Count==0 || floor<0 || floor>=levels.Count) return _text.FloorUnknown;
      // With no entrance, the raw bottom-up index is shown, so the lowest floor is 0.
      if (!entranceHeight.HasValue) return _text.FloorPrefix + floor + _text.BottomUp;
      // Counted from the floor nearest the entrance. Entrance index 2 gives floor 4 the positive
      // prefix plus 2, and floor 0 the negative prefix plus 2.
      int relative=floor-FloorDetector.Nearest(levels,entranceHeight.Value);
      return relative==0?_text.EntranceFloor:relative>0?_text.FloorPositive+relative:_text.FloorNegative+(-relative);
    }
  }
}
