/*
 * Supplies the shape curves for the stretch-and-shrink of a swallowed object over Duration
 * seconds. Evaluate maps normalised time t, clamped to 0..1, to the three factors.
 */
using UnityEngine;

namespace Cydetra.BlackHole.Core;

public static class Spaghetti
{
    public const float Duration = 0.55f;

    // Evaluate the stream at normalised time 0 (just swallowed) to 1 (shrunk to nothing).
    //
    //   diameter   width across the axis, shrinking to zero.
    //   length     stretch along the axis, rising then falling to zero.
    //   swallow    inward progress, accelerating toward the end.
    public static void Evaluate(float t, out float diameter, out float length, out float swallow)
    {
        t = Mathf.Clamp01(t);
        diameter = Mathf.Pow(1f - t, 1.5f);
        // Peaks near t ≈ 0.61 at about 2.9 times the starting stretch, then reaches 0 at t = 1.
        length = (1f + 6f * t) * Mathf.Sqrt(1f - t);
        swallow = t * t;
    }
}
