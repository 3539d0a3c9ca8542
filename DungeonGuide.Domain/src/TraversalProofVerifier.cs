using System.Collections.Generic;

namespace DungeonGuide
{
    /// <summary>
    /// Verifies jump and drop candidates that a bound proof shows the player can make now: the
    /// proof needed no more jump force and skill than the player has, and a jump also needs the
    /// stamina for it. Only edges verified here are ever unverified again.
    /// </summary>
    internal sealed class TraversalProofVerifier
    {
        private HashSet<NavEdge> _verified = new HashSet<NavEdge>();

        public void Apply(IDictionary<(string, string), NavEdge> candidates, IEnumerable<TraversalProof> proofs,
            float jumpForce, float jumpSkill, float stamina, float staminaUsage)
        {
            var verified = new HashSet<NavEdge>();
            foreach (var proof in proofs)
            {
                // ObservedTraversalReplay binds proof ends to node positions, so their keys are the node keys.
                if (proof.jumpForce > jumpForce || proof.jumpSkill > jumpSkill
                    || !candidates.TryGetValue((Point.Key(proof.from), Point.Key(proof.to)), out var edge)) continue;
                if (edge.Kind == PassageKind.Drop || edge.Kind == PassageKind.Jump && stamina >= staminaUsage)
                    verified.Add(edge);
            }
            foreach (var edge in _verified)
                if (!verified.Contains(edge)) edge.Verified = false;
            foreach (var edge in verified) edge.Verified = true;
            _verified = verified;
        }

        public void Reset()
        {
            foreach (var edge in _verified) edge.Verified = false;
            _verified.Clear();
        }
    }
}
