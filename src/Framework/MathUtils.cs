namespace Framework
{
    public static class MathUtils
    {
        /// <summary>
        /// value wrapped into [min, max): max gives min, min - 1 gives max - 1 (for a range of ints).
        /// </summary>
        public static float Wrap(float value, float min, float max)
        {
            float range = max - min;
            if (range <= 0f)
            {
                return min;
            }
            float offset = (value - min) % range;
            return min + (offset < 0f ? offset + range : offset);
        }
    }
}
