/*
 * Chooses between a full-floor surface and a known-area surface for the overview thumbnail and
 * crops the view to the known frame. Each Tick refreshes the mode and frames, ticks the selected
 * surface, and spends any leftover budget on the other.
 */
using UnityEngine;

namespace DungeonGuide
{
    // Owns two maps. Full terrain is primary whenever no usable known frame
    // exists; known terrain is primary otherwise. The other map only advances
    // when spare work budget remains.
    internal sealed class OverviewThumbnailRenderer : System.IDisposable
    {
        readonly ProjectedOverviewSurface _full = new ProjectedOverviewSurface();
        readonly ProjectedOverviewSurface _known = new ProjectedOverviewSurface();
        OverviewFrame _knownFrame;
        bool _hasKnown;
        bool _reveal;
        /// <summary>
        /// Known is used only without reveal, when a known frame exists that differs from the full
        /// raster's frame and the known surface has already published a raster for it.
        /// </summary>
        bool UsesKnown => !_reveal && _hasKnown && !_knownFrame.Matches(_full.Raster) && _knownFrame.Matches(_known.Raster);
        ProjectedOverviewSurface Selected => UsesKnown ? _known : _full;

        public Texture2D Texture => Selected.Texture;
        public Rect Viewport
        {
            get
            {
                // Reveal, the absence of a known frame, or an unpublished surface shows the whole
                // texture.
                if (_reveal || !_hasKnown || Selected.Raster == null) return new Rect(0f, 0f, 1f, 1f);
                var crop = _knownFrame.Crop(Selected.Raster);
                return new Rect(crop.X, crop.Y, crop.Scale, crop.Scale);
            }
        }

        public void SetMode(bool reveal)
        {
            _reveal = reveal;
            _full.SetMode(reveal);
            // The known surface never uses reveal mode.
            _known.SetMode(false);
        }
        public void SetKnownFrame(OverviewFloor known, float spacing) { _hasKnown = known != null; if (_hasKnown) _knownFrame = new OverviewFrame(known, spacing); }

        public void Tick(DungeonSession session, OverviewFloor full, OverviewFloor known, bool reveal, FrameWorkBudget budget)
        {
            SetMode(reveal);
            SetKnownFrame(known, session.Scan.Spacing);
            var fullFrame = new OverviewFrame(full, session.Scan.Spacing);
            // Evaluated after SetKnownFrame so the choice reflects this tick's frames.
            bool usedKnown = UsesKnown;
            (usedKnown ? _known : _full).Tick(session, usedKnown ? _knownFrame : fullFrame, reveal && !usedKnown, budget);
            AdvanceSecondary(session, fullFrame, usedKnown, budget);
        }

        void AdvanceSecondary(DungeonSession session, OverviewFrame fullFrame, bool primaryKnown, FrameWorkBudget budget)
        {
            // The secondary map advances only once the full surface has published, the frames
            // differ, and the budget grants another work slot.
            if (!_full.Ready || !_hasKnown || _knownFrame.Matches(_full.Raster) || !budget.TryStartWork()) return;
            if (primaryKnown) _full.Tick(session, fullFrame, false, budget);
            else _known.Tick(session, _knownFrame, false, budget);
        }

        public void Dispose() { _full.Dispose(); _known.Dispose(); }
    }
}
