/*
 * Manual scans need an interior or the outdoor option. Keeping a session needs to be inside
 * bounds, plus either an interior or a manual area with the outdoor option.
 */
namespace DungeonGuide
{
    public sealed class DungeonActivationPolicy
    {
        public bool CanScanManually(bool inInterior, bool allowOutdoorMapping = false)
            => inInterior || allowOutdoorMapping;

        public bool CanRetainSession(bool isManualArea, bool insideBounds, bool inInterior, bool allowOutdoorMapping = false)
            => insideBounds && (inInterior || (isManualArea && allowOutdoorMapping));
    }
}
