/*
 * Stores a float interval as public Min and Max fields and offers random picks, interpolation and
 * clamping through Unity's Mathf and Random. ChooseRandom and GetProportion simply forward to
 * RandomValue and InverseLerp.
 */
using UnityEngine;

namespace Framework
{
    [System.Serializable]
    public struct FloatRange
    {
        public float Min;

        public float Max;

        public FloatRange(float min, float max)
        {
            this.Min = min;
            this.Max = max;
        }

        public float RandomValue()
        {
            return UnityEngine.Random.Range(Min, Max);
        }

        public float Lerp(float t)
        {
            return Mathf.Lerp(Min, Max, t);
        }

        /// <summary>
        /// Interpolates from Max back to Min, so with Min 2 and Max 6, Lerp(0.25) gives 3 while
        /// ReverseLerp(0.25) gives 5. InverseLerp(3) maps 3 back to 0.25.
        /// </summary>
        public float ReverseLerp(float t)
        {
            return Mathf.Lerp(Max, Min, t);
        }

        public float InverseLerp(float value)
        {
            return Mathf.InverseLerp(Min, Max, value);
        }

        public float ReverseInverseLerp(float t)
        {
            return Mathf.InverseLerp(Max, Min, t);
        }

        public float Clamp(float value)
        {
            return Mathf.Clamp(value, Min, Max);
        }

        public float ChooseRandom()
        {
            return RandomValue();
        }

        public float GetProportion(float value)
        {
            return InverseLerp(value);
        }
    }
}
