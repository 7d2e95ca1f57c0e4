/*
 * Computes the acceleration a black hole applies to one body per call, plus the distances that
 * decide swallowing and keep the player out. Acceleration builds a softened inverse-square pull
 * with an outer fade, then adds a swirl toward orbit, a radial drag and a speed cap. For player
 * bodies it then hands off to PlayerAcceleration for scaling and a safety floor. Repel returns
 * only the faded pull reversed. Nothing is kept between calls, and every value comes from the
 * FieldParams passed in.
 */
using UnityEngine;

namespace Cydetra.BlackHole.Core;

public static class Field
{
    // Softening so the acceleration stays finite as r tends to zero:
    // a = GM/(r²+ε²).
    public static float Softening(in FieldParams p) => p.ShadowRadius * 0.6f + 0.05f;

    // Radius the player is always pushed back out to.
    public static float PlayerSafeRadius(in FieldParams p) => p.ShadowRadius * 2.4f + 0.6f;

    /// <summary>
    /// Only Pull mode swallows. With ShadowRadius 1, anything at 1.25 m or closer qualifies.
    /// </summary>
    public static bool ShouldEat(float distance, in FieldParams p) =>
        p.Mode == GravityMode.Pull && distance <= p.ShadowRadius * 1.25f;

    // Closest distance to the hole along the straight path offset + velocity·f·dt,
    // with f between 0 and 1.
    public static float ClosestApproach(Vector3 offset, Vector3 velocity, float dt)
    {
        Vector3 step = velocity * dt;
        float len2 = step.sqrMagnitude;
        // A near-zero step would make the division blow up, so the body is treated as stationary.
        if (len2 < 1e-8f) return offset.magnitude;
        // Projects the centre onto the step and clamps it to the segment. Example: offset (2,0,0)
        // and step (-4,0,0) give f = 8/16 = 0.5 and a distance of 0.
        float f = Mathf.Clamp01(-Vector3.Dot(offset, step) / len2);
        return (offset + step * f).magnitude;
    }

    // Acceleration (m/s²) on a body at `offset` from the hole's centre moving at
    // `velocity`. Newtonian, softened, with a swirl that turns infall into orbit
    // and a drag that lets a captured body spiral home. `spinAxis` is the hole's
    // spin axis in world space.
    public static Vector3 Acceleration(Vector3 offset, Vector3 velocity, in FieldParams p,
                                       BodyKind kind, Vector3 spinAxis)
    {
        if (p.Mode == GravityMode.Off) return Vector3.zero;

        float r = offset.magnitude;
        // Below 0.0001 m the direction r̂ is undefined, so no force is applied.
        if (r >= p.Range || r < 0.0001f) return Vector3.zero;

        Vector3 rHat = offset / r;
        float eps = Softening(p);

        // Magnitude, fading to zero across the outer 20% of Range so a body
        // crossing the boundary does not feel a step.
        float mag = p.GM / (r * r + eps * eps);
        // Example: Range 25 and r 22.5 give x = 2.5/5 = 0.5, and Smooth01(0.5) = 0.5, halving the
        // pull.
        mag *= 1f - Smooth01((r - p.Range * 0.8f) / (p.Range * 0.2f));
        mag = Mathf.Min(mag, p.MaxAccel);

        if (p.Mode == GravityMode.Repel)
        {
            // White hole: the same field outward, with no spin or drag.
            Vector3 repel = rHat * mag;
            // A repelled player is only scaled and gets none of the safety floor.
            return kind == BodyKind.Player ? repel * p.PlayerFactor : repel;
        }

        Vector3 pull = -rHat * mag;

        // Swirl: steer the tangential velocity toward a rotation about the spin
        // axis. The direction is r̂ × axis, not the velocity, so a body at rest
        // still gets a tangential push.
        float inRadial = Vector3.Dot(velocity, rHat);
        // The velocity with its radial part removed: the tangential velocity the swirl steers.
        Vector3 vTangential = velocity - rHat * inRadial;
        Vector3 east = Vector3.Cross(rHat, spinAxis);
        float eastMag = east.magnitude;

        // Swirl target a fraction of the circular speed, faded out near the shadow.
        float swirlFade = Smooth01((r - p.ShadowRadius * 1.5f) / (p.ShadowRadius * 4f));
        float swirlFrac = p.Swirl * swirlFade;
        // √(mag·r) is the circular-orbit speed, where v²/r equals the pull. When east is near zero
        // the body is on the spin axis, so no target is set.
        Vector3 vTarget = eastMag > 1e-3f
            ? east * (Mathf.Sqrt(mag * r) * swirlFrac)
            : Vector3.zero;

        // Rate of steering toward the target, stronger closer in and scaled down
        // where the pull is weak.
        float braking = 1f - r / p.Range;
        // Example: r 5, Range 25 and mag 6 give braking 0.8 and rate (0.4 + 1.2) × 1 = 1.6 per
        // second.
        float rate = (0.4f + 1.5f * braking) * Mathf.Min(1f, mag / 3f);
        Vector3 accel = pull + (vTarget - vTangential) * rate;

        // Damp outward motion near the hole, so whatever the swirl captures
        // spirals inward rather than escaping.
        float dragRange = p.ShadowRadius * 6f + 0.5f;
        if (r < dragRange && inRadial > 0f)
            accel -= rHat * (inRadial * 7f * (1f - r / dragRange));

        // Keep speeds sane so accumulated integration can't hurl something away.
        float vMag = velocity.magnitude;
        const float vMax = 25f;
        if (vMag > vMax)
            accel -= velocity * ((vMag - vMax) / vMag * 8f);

        if (kind == BodyKind.Player)
            accel = PlayerAcceleration(accel, r, rHat, velocity, p);

        return accel;
    }

    // Player only: scaled pull, blended out near the hole, with a floor that
    // keeps the player outside the safe radius.
    static Vector3 PlayerAcceleration(Vector3 acc, float r, Vector3 outward, Vector3 velocity,
                                      in FieldParams p)
    {
        acc *= p.PlayerFactor;

        float safe = PlayerSafeRadius(p);
        float freeEdge = safe * 1.6f;
        // Example: ShadowRadius 1 gives safe 3.0 and freeEdge 4.8. Beyond 4.8 m the player feels
        // only the scaled field.
        if (r >= freeEdge) return acc;

        float factorTaper = Smooth01((r - safe) / (freeEdge - safe));
        // Inward speed toward the hole.
        float inward = Mathf.Max(0f, -Vector3.Dot(velocity, outward));

        // Fade the pull out and push back against inward motion across the taper.
        acc = acc * factorTaper + outward * (inward * 12f * (1f - factorTaper));

        // Safety floor: an outward push growing with depth below the safe radius
        // and with inward speed.
        if (r < safe) acc += outward * ((safe - r) * 80f + inward * 16f);

        return acc;
    }

    static float Smooth01(float x)
    {
        x = Mathf.Clamp01(x);
        // Smoothstep 3x² − 2x³ runs from 0 to 1 with zero slope at both ends, so the fades join
        // without a kink.
        return x * x * (3f - 2f * x);
    }
}
