/*
 * Watches the local player each tick to record jumps. Leaving the ground after a grounded frame
 * starts a flight and captures jump force and skill. Touching down within three seconds stores a
 * proof from the last grounded point to the landing point in the session's traversal list. The
 * replay is reset whenever a proof is added. While the replay is ready, the verifier is reapplied
 * at most every half second with the player's current jump and stamina values. Any state in which
 * movement can't be observed resets everything.
 */
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace DungeonGuide;

/// <summary>
/// Records observed jumps from a grounded takeoff to a landing and
/// periodically applies them to the traversal verifier.
/// </summary>
internal sealed class TraversalRecorder
{
    private readonly ObservedTraversalReplay _replay;
    private readonly TraversalProofVerifier _verifier;
    private Point _grounded;
    private bool _hasGround;
    private bool _airborne;
    private float _began;
    private float _jumpForce;
    private float _jumpSkill;
    private float _nextApply;
    /// <summary>
    /// The field is found by reflection at any visibility; if it is absent, CanObserve is always
    /// false and nothing is recorded.
    /// </summary>
    private readonly FieldInfo _debugFly = typeof(Player).GetField("m_debugFly", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

    public TraversalRecorder(ObservedTraversalReplay replay, TraversalProofVerifier verifier)
    {
        _replay = replay;
        _verifier = verifier;
    }

    public void Reset()
    {
        _hasGround = _airborne = false;
        _verifier.Reset();
        _replay.Reset();
    }

    public void Tick(DungeonSession session, Player player)
    {
        if (!CanObserve(session, player))
        {
            Reset();
            return;
        }
        TrackMovement(session, player);
        _replay.Tick(session.Scan, session.Data.traversals);
        if (!_replay.Ready)
            _verifier.Reset();
        else if (Time.unscaledTime >= _nextApply)
        {
            _nextApply = Time.unscaledTime + 0.5f;
            Apply(session, player);
        }
    }

    public void Apply(DungeonSession session, Player player)
    {
        if (session.Scan == null)
            return;
        _verifier.Apply(session.Scan.TraversalCandidates, session.Data.traversals,
            player.m_jumpForce, player.GetSkillFactor(Skills.SkillType.Jump),
            player.GetStamina(), player.m_jumpStaminaUsage);
    }

    private bool CanObserve(DungeonSession session, Player player) =>
        session.Scan != null && !player.IsTeleporting() && !player.IsDead() &&
        player.m_grappling <= 0f && !GrapplingPoint.m_localGrappler &&
        _debugFly != null && _debugFly.GetValue(player) is false;

    private void TrackMovement(DungeonSession session, Player player)
    {
        var grounded = player.IsOnGround();
        var position = UnityPoints.P(player.transform.position);
        // A flight starts only on the first airborne frame after a grounded one, so the takeoff
        // point is the last grounded position.
        if (!grounded && _hasGround && !_airborne)
        {
            _airborne = true;
            _began = Time.unscaledTime;
            _jumpForce = player.m_jumpForce;
            _jumpSkill = player.GetSkillFactor(Skills.SkillType.Jump);
        }
        if (grounded)
        {
            // Landings after three seconds are dropped, but the grounded state still resets so the
            // next jump starts cleanly.
            if (_airborne && Time.unscaledTime - _began < 3f)
                RecordLanding(session, player);
            _airborne = false;
            _hasGround = true;
            _grounded = position;
        }
    }

    private void RecordLanding(DungeonSession session, Player player)
    {
        var landing = UnityPoints.P(player.transform.position);
        var distance = Point.Distance(_grounded, landing);
        // Hops under 0.75 units and moves over 30 are ignored; a 0.5-unit step stores nothing.
        if (distance < .75f || distance > 30f)
            return;
        session.Data.traversals.Add(new TraversalProof
        {
            from = _grounded, to = landing,
            jumpForce = _jumpForce, jumpSkill = _jumpSkill
        });
        _replay.Reset();
    }
}
