/*
 * Makes a float network variable that smooths its received values through Netcode's float
 * interpolator before they are read.
 */
using Unity.Netcode;

public class InterpolatedNetworkFloat : InterpolatedNetworkVariable<float>
{
    public InterpolatedNetworkFloat(float value = default, Unity.Netcode.NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone, Unity.Netcode.NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server, float maximumInterpolationTime = 0.1f) : base(value, readPerm, writePerm, maximumInterpolationTime)
    {
    }

    /// <summary>
    /// Called from the base constructor before this class's constructor body runs, so it must not
    /// rely on instance fields.
    /// </summary>
    protected override BufferedLinearInterpolator<float> GetInterpolator()
    {
        return new BufferedLinearInterpolatorFloat();
    }
}
