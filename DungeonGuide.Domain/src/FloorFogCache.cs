/*
 * Keeps a fog mask current for one raster, rebuilding it step by step under a per-frame work
 * budget. Ready keeps the last finished mask while the next one builds.
 */
using System;
using System.Collections.Generic;

namespace DungeonGuide
{
    internal sealed class FloorFogCache : IDisposable
    {
        private FloorPlanRaster? _raster;
        private int _revision = -1;
        private IEnumerator<byte>? _build;
        private FloorFogMask? _pending;
        public FloorFogMask? Ready { get; private set; }

        public void Tick(FloorPlanRaster raster, Exploration exploration, FrameWorkBudget budget)
        {
            // A new raster object restarts at once. A changed Revision restarts only when no build
            // is running, so reveals during a build wait until the first Tick after it finishes.
            if (!ReferenceEquals(_raster, raster) || (_build == null && _revision != exploration.Revision))
            {
                _build?.Dispose();
                _raster = raster;
                _revision = exploration.Revision;
                _pending = new FloorFogMask(raster);
                _build = _pending.Build(exploration).GetEnumerator();
            }
            // Each granted unit of budget advances the build by one step, which is one raster row.
            while (_build != null && budget.TryStartWork())
            {
                if (!_build.MoveNext())
                {
                    _build.Dispose();
                    _build = null;
                    // Ready is replaced only when a build completes, so readers never see a partly
                    // built mask.
                    Ready = _pending;
                    _pending = null;
                }
            }
        }

        /// <summary>
        /// Clears everything, so the next Tick starts a fresh build.
        /// </summary>
        public void Dispose()
        {
            _build?.Dispose();
            _build = null;
            _raster = null;
            _pending = Ready = null;
            _revision = -1;
        }
    }
}
