namespace DungeonGuide
{
    /// <summary>Tracks the map's secondary control area without platform input calls.</summary>
    internal sealed class MapToolbarState
    {
        private bool _wasOpen;

        public bool Expanded { get; private set; }

        public void SetMapOpen(bool open)
        {
            // Collapses when the map closes or opens fresh. The toolbar stays expanded only while
            // the map remains open.
            if (!open || !_wasOpen) Collapse();
            _wasOpen = open;
        }
        public void Toggle() => Expanded = !Expanded;
        public void Collapse() => Expanded = false;
    }
}
