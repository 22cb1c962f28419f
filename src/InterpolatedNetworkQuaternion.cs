/*
 * Makes a Quaternion network variable whose received rotations are smoothed through Netcode's
 * quaternion interpolator.
 */
using UnityEngine;

public class InterpolatedNetworkQuaternion : InterpolatedNetworkVariable<Quaternion>
{
    public InterpolatedNetworkQuaternion(Quaternion value = default, Unity.Netcode.NetworkVariableReadPermission readPerm = Unity.Netcode.NetworkVariableReadPermission.Everyone, Unity.Netcode.NetworkVariableWritePermission writePerm = Unity.Netcode.NetworkVariableWritePermission.Server, float maximumInterpolationTime = 0.1f)
        : base(value, readPerm, writePerm, maximumInterpolationTime)
    {
    }

    /// <summary>
    /// Runs inside the base constructor, so the interpolator exists before MaximumInterpolationTime
    /// is applied.
    /// </summary>
    protected override Unity.Netcode.BufferedLinearInterpolator<Quaternion> GetInterpolator()
    {
        return new Unity.Netcode.BufferedLinearInterpolatorQuaternion();
    }
}
