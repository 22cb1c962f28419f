// Stand-in for Unity Netcode for GameObjects (Unity.Netcode): BufferedLinearInterpolator and its float/Vector3/Quaternion
// forms (only the game's unused interpolated variables use them): moves toward the last measurement.
using System;
using UnityEngine;

namespace Unity.Netcode
{
    public abstract class BufferedLinearInterpolator<T> where T : struct
    {
        public float MaximumInterpolationTime = 0.1f;

        private T _current;
        private T _target;
        private bool _hasValue;

        public void AddMeasurement(T newMeasurement, double sentTime)
        {
            if (!_hasValue)
            {
                _current = newMeasurement;
                _hasValue = true;
            }
            _target = newMeasurement;
        }

        /// <summary>
        /// The times given here and to AddMeasurement are ignored, unlike Netcode, which buffers by
        /// time; each call moves deltaTime/MaximumInterpolationTime toward the last measurement.
        /// </summary>
        public T Update(float deltaTime, double renderTime, double serverTime)
        {
            float t = MaximumInterpolationTime > 0f ? Math.Clamp(deltaTime / MaximumInterpolationTime, 0f, 1f) : 1f;
            _current = Interpolate(_current, _target, t);
            return _current;
        }

        protected abstract T Interpolate(T start, T end, float time);

        protected abstract T InterpolateUnclamped(T start, T end, float time);
    }

    public class BufferedLinearInterpolatorFloat : BufferedLinearInterpolator<float>
    {
        protected override float InterpolateUnclamped(float start, float end, float time)
        {
            return start + (end - start) * time;
        }

        protected override float Interpolate(float start, float end, float time)
        {
            return InterpolateUnclamped(start, end, Math.Clamp(time, 0f, 1f));
        }
    }

    public class BufferedLinearInterpolatorVector3 : BufferedLinearInterpolator<Vector3>
    {
        protected override Vector3 InterpolateUnclamped(Vector3 start, Vector3 end, float time)
        {
            return new Vector3(start.x + (end.x - start.x) * time, start.y + (end.y - start.y) * time, start.z + (end.z - start.z) * time);
        }

        protected override Vector3 Interpolate(Vector3 start, Vector3 end, float time)
        {
            return InterpolateUnclamped(start, end, Math.Clamp(time, 0f, 1f));
        }
    }

    public class BufferedLinearInterpolatorQuaternion : BufferedLinearInterpolator<Quaternion>
    {
        protected override Quaternion InterpolateUnclamped(Quaternion start, Quaternion end, float time)
        {
            float x = start.x + (end.x - start.x) * time;
            float y = start.y + (end.y - start.y) * time;
            float z = start.z + (end.z - start.z) * time;
            float w = start.w + (end.w - start.w) * time;
            float length = (float)Math.Sqrt(x * x + y * y + z * z + w * w);
            return length > 0f ? new Quaternion(x / length, y / length, z / length, w / length) : end;
        }

        protected override Quaternion Interpolate(Quaternion start, Quaternion end, float time)
        {
            return InterpolateUnclamped(start, end, Math.Clamp(time, 0f, 1f));
        }
    }
}
