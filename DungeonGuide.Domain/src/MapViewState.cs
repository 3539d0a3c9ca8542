/*
 * Tracks which dungeon floor the map shows. CurrentFloor follows the player's height among the
 * floor levels, and an optional manual choice overrides it through SelectedFloor. RemapFloors
 * carries both choices over when the level list is replaced.
 */
namespace DungeonGuide {
    public sealed class MapViewState {
        public bool Dungeon = true, Overlay, Overview, RevealAll;
        public int CurrentFloor { get; private set; }
        int? _manualFloor;
        public int SelectedFloor => _manualFloor ?? CurrentFloor;
        public void Enter() { Dungeon = true; Overview = false; _manualFloor = null; CurrentFloor = 0; }

        /// <summary>
        /// Stored indexes are clamped first so they stay valid if the level list has shrunk. An
        /// empty list leaves all state untouched.
        /// </summary>
        public void Track(System.Collections.Generic.IReadOnlyList<float> levels, float y) {
            if (levels.Count == 0) return;
            CurrentFloor = System.Math.Min(CurrentFloor, levels.Count - 1);
            if (_manualFloor != null) _manualFloor = System.Math.Min(_manualFloor.Value, levels.Count - 1);
            int nearest = FloorDetector.Nearest(levels, y);
            // Hysteresis: the floor switches only when the chosen level is more than 0.65 closer
            // than the current one. Example with levels 0 and 3, current floor 0, and the call
            // picking level 3: at y=1.8, 1.2+0.65=1.85 is not below 1.8, so the floor stays; at
            // y=1.9, 1.1+0.65=1.75 is below 1.9, so it switches.
            if (System.Math.Abs(y - levels[nearest]) + 0.65f < System.Math.Abs(y - levels[CurrentFloor])) CurrentFloor = nearest;
        }

        /// <summary>
        /// Each stored index is turned into its height in the old list, and that height is then
        /// matched to an index in the new list. This keeps both choices on the same physical
        /// height.
        /// </summary>
        public void RemapFloors(System.Collections.Generic.IReadOnlyList<float> previous, System.Collections.Generic.IReadOnlyList<float> replacement) {
            if (previous.Count == 0 || replacement.Count == 0) return;
            float automatic = previous[System.Math.Min(CurrentFloor, previous.Count - 1)];
            CurrentFloor = FloorDetector.Nearest(replacement, automatic);
            if (_manualFloor != null) {
                float manual = previous[System.Math.Min(_manualFloor.Value, previous.Count - 1)];
                _manualFloor = FloorDetector.Nearest(replacement, manual);
            }
        }
        /// <summary>
        /// Steps from the selected floor and clamps the result to 0..count-1. A count of zero or
        /// less does nothing.
        /// </summary>
        public void ChangeFloor(int delta, int count) { if (count > 0) _manualFloor = System.Math.Max(0, System.Math.Min(count - 1, SelectedFloor + delta)); }
        public void OpenFloor(int floor, int count) { if (floor >= 0 && floor < count) { _manualFloor = floor; Overview = false; } }
        public void Follow() { _manualFloor = null; }
    }
}
