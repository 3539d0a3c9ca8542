namespace DungeonGuide
{
    /// <summary>Owns jump range and arc geometry independently of platform input.</summary>
    internal static class JumpCandidateGeometry
    {
        /// <summary>
        /// Both limits are inclusive. Rise may be at most 0.9 up and at most 2 down.
        /// </summary>
        public static bool WithinRange(float horizontalDistance, float rise)
        {
            return horizontalDistance >= 1.5f && horizontalDistance <= 2.8f &&
                   rise <= 0.9f && rise >= -2f;
        }
        public static float ArcLift(float progress)
        {
            // The lift is 0.8 at both ends and peaks at 1.7 at progress 0.5.
            return 0.8f + 4f * progress * (1 - progress) * 0.9f;
        }
    }
}
