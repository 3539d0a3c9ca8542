/*
 * Computes a ballistic shot that lands exactly on a target offset for a given launch speed and
 * gravity, and samples points along it. TryCreate solves the flight time once and stores the
 * matching velocity, so At only evaluates the motion equation at a fraction of that time.
 */
using System;

namespace DungeonGuide
{
    /// <summary>Stores one gravity-compensated velocity; evaluation performs no search.</summary>
    internal readonly struct GrappleShot
    {
        private readonly Point _velocity;
        private readonly float _gravity;
        private readonly float _duration;

        private GrappleShot(Point velocity, float gravity, float duration)
        {
            _velocity = velocity;
            _gravity = gravity;
            _duration = duration;
        }

        /// <summary>
        /// Returns the offset from the launch point at progress times the flight time. Progress 1
        /// yields the original delta, because the stored vertical velocity adds back the gravity
        /// drop.
        /// </summary>
        public Point At(float progress)
        {
            float time = _duration * progress;
            return new Point(_velocity.x * time, _velocity.y * time - 0.5f * _gravity * time * time,
                             _velocity.z * time);
        }

        public static bool TryCreate(Point delta, float speed, float gravity, float lifetime,
                                     out GrappleShot shot)
        {
            shot = default(GrappleShot);
            if (!Finite(delta.x) || !Finite(delta.y) || !Finite(delta.z) || !Finite(speed) ||
                speed <= 0 || !Finite(gravity) || gravity < 0 || !Finite(lifetime) || lifetime < 0)
                return false;
            // Without gravity, delta (3, 0, 4) at speed 5 gives a squared distance of 25 and a
            // duration of 1, so the velocity is (3, 0, 4).
            float duration = Duration((double)delta.x * delta.x + (double)delta.y * delta.y +
                                      (double)delta.z * delta.z,
                                      delta.y, speed, gravity);
            // A zero duration covers both an unreachable target and a zero delta; a lifetime of 0
            // means no limit on flight time.
            if (!(duration > 0) || !Finite(duration) || (lifetime > 0 && duration > lifetime))
                return false;
            Point velocity = new Point(delta.x / duration, delta.y / duration + 0.5f * gravity * duration,
                                       delta.z / duration);
            shot = new GrappleShot(velocity, gravity, duration);
            return true;
        }
        private static float Duration(double squaredDistance, float rise, float speed, float gravity)
        {
            // Smaller positive time root of the launch equation, in a form that stays finite without gravity.
            double v2 = (double)speed * speed - gravity * rise;
            // A negative discriminant means the speed cannot reach the target under this gravity.
            double disc = v2 * v2 - gravity * (double)gravity * squaredDistance;
            return v2 <= 0 || disc < 0
                ? 0f : (float)Math.Sqrt(2.0 * squaredDistance / (v2 + Math.Sqrt(disc)));
        }
        private static bool Finite(float value)
        {
            return !float.IsNaN(value) && !float.IsInfinity(value);
        }
    }
}
