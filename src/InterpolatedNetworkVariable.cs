/*
 * Stores each replicated value change as a timestamped measurement in a subclass-supplied
 * interpolator. UpdateInterpolation turns those measurements into a smoothed value once per frame.
 * OnInitialize must have run first so that changes get recorded.
 */
using System;
using Unity.Netcode;
using UnityEngine;

public abstract class InterpolatedNetworkVariable<T> : Unity.Netcode.NetworkVariable<T> where T : struct, IEquatable<T>
{
    private BufferedLinearInterpolator<T> _interpolator;
    protected abstract BufferedLinearInterpolator<T> GetInterpolator();
    
    public float MaximumInterpolationTime
    {
        get
        {
            return _interpolator.MaximumInterpolationTime;
        }
        set
        {
            _interpolator.MaximumInterpolationTime = value;
        }
    }
    
    public BufferedLinearInterpolator<T> Interpolator
    {
        get
        {
            return _interpolator;
        }
    }
    private int _totalMeasurements;
    
    public InterpolatedNetworkVariable(T value, NetworkVariableReadPermission readPerm, NetworkVariableWritePermission writePerm, float maximumInterpolationTime = 0.1f) : base(value, readPerm, writePerm)
    {
        _interpolator = GetInterpolator();
        _interpolator.MaximumInterpolationTime = maximumInterpolationTime;
    }

    public override void OnInitialize()
    {
        base.OnInitialize();
        OnValueChanged += (oldValue, newValue) =>
        {
            _totalMeasurements += 1;
            // Each value is timestamped one tick behind current server time, matching the render
            // time that UpdateInterpolation passes.
            _interpolator.AddMeasurement(newValue, NetworkManager.Singleton.ServerTime.TimeTicksAgo(1).Time);
        };
    }
    
    public T UpdateInterpolation()
    {
        // With no measurements yet, the interpolator has nothing to blend, so the raw replicated
        // value is returned.
        if (_totalMeasurements == 0)
        {
            return Value;
        }
        var currentServerTime = NetworkManager.Singleton.ServerTime;

        // One measurement gives no pair to blend, so the interpolator is advanced but the raw
        // value is returned.
        if (_totalMeasurements == 1)
        {
            _interpolator.Update(Time.deltaTime, currentServerTime.TimeTicksAgo(1).Time, currentServerTime.Time);
            return Value;
        }
      
        // Uses Time.deltaTime, so it should be called once per frame.
        return _interpolator.Update(Time.deltaTime, currentServerTime.TimeTicksAgo(1).Time, currentServerTime.Time);
    }
}
