/*
 * Makes a Vector2 network variable that passes its received positions through the local Vector2
 * interpolator subclass to smooth them.
 */
using UnityEngine;

public class InterpolatedNetworkVector2 : InterpolatedNetworkVariable<Vector2>
{
    public InterpolatedNetworkVector2(Vector2 value = default, Unity.Netcode.NetworkVariableReadPermission readPerm = Unity.Netcode.NetworkVariableReadPermission.Everyone, Unity.Netcode.NetworkVariableWritePermission writePerm = Unity.Netcode.NetworkVariableWritePermission.Server, float maximumInterpolationTime = 0.1f)
        : base(value, readPerm, writePerm, maximumInterpolationTime)
    {
    }

    /// <summary>
    /// Runs inside the base constructor, so the instance it returns is the one that gets the
    /// maximum interpolation time.
    /// </summary>
    protected override Unity.Netcode.BufferedLinearInterpolator<Vector2> GetInterpolator()
    {
        return new BufferedLinearInterpolatorVector2();
    }
}
