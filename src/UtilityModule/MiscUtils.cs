using System;

namespace UtilityModule
{
    public static class MiscUtils
    {
        /// <summary>
        /// Like Mathf.Lerp but t is not clamped, so t outside 0..1 goes past a or b.
        /// </summary>
        public static float LerpExtrapolate(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        /// <summary>
        /// A linear volume (0..1) in decibels for an audio mixer: 1 gives 0 dB, 0.5 about -6 dB,
        /// and 0 (or anything at or below -80 dB) gives -80 dB, the mixer's silence.
        /// </summary>
        public static float DBVolume(float linear01)
        {
            return linear01 <= 0.0001f ? -80f : Math.Max(-80f, 20f * MathF.Log10(linear01));
        }

        public static T[] SubArray<T>(T[] data, int index, int length)
        {
            T[] result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }
    }
}
