/*
 * Makes a Vector3 network variable that passes its received values through Netcode's Vector3
 * interpolator to smooth them between updates.
 */
using UnityEngine;

public class InterpolatedNetworkVector3 : InterpolatedNetworkVariable<Vector3>
{
    public InterpolatedNetworkVector3(Vector3 value = default, Unity.Netcode.NetworkVariableReadPermission readPerm = Unity.Netcode.NetworkVariableReadPermission.Everyone, Unity.Netcode.NetworkVariableWritePermission writePerm = Unity.Netcode.NetworkVariableWritePermission.Server, float maximumInterpolationTime = 0.1f) 
        : base(value, readPerm, writePerm, maximumInterpolationTime)
    {
    }

    /// <summary>
    /// Runs inside the base constructor, before any instance fields of this class are set.
    /// </summary>
    protected override Unity.Netcode.BufferedLinearInterpolator<Vector3> GetInterpolator()
    {
        return new Unity.Netcode.BufferedLinearInterpolatorVector3();
    }
}
