/*
 * Supplies Vector2 blending to Netcode's buffered interpolator, which calls these two hooks with a
 * time fraction.
 */
using Unity.Netcode;
using UnityEngine;

public class BufferedLinearInterpolatorVector2 : Unity.Netcode.BufferedLinearInterpolator<Vector2>
{
    protected override Vector2 InterpolateUnclamped(Vector2 start, Vector2 end, float time)
    {
        // LerpUnclamped extrapolates past the endpoints when time is outside 0..1.
        return Vector2.LerpUnclamped(start, end, time);
    }
    protected override Vector2 Interpolate(Vector2 start, Vector2 end, float time)
    {
        // Lerp clamps time to 0..1, so the result stays between start and end.
        return Vector2.Lerp(start, end, time);
    }
}
