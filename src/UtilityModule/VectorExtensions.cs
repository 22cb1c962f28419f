/*
 * Vector helpers that return a copy with one component offset, or convert between Vector2 and
 * Vector3. For example, (1, 2, 3).AddY(5) gives (1, 7, 3).
 */
using UnityEngine;

namespace UtilityModule
{
    public static class VectorExtensions
    {
        public static Vector3 AddX(this Vector3 vector, float x)
        {
            return new Vector3(vector.x + x, vector.y, vector.z);
        }

        public static Vector3 AddY(this Vector3 vector, float y)
        {
            return new Vector3(vector.x, vector.y + y, vector.z);
        }

        public static Vector3 AddZ(this Vector3 vector, float z)
        {
            return new Vector3(vector.x, vector.y, vector.z + z);
        }

        public static Vector2 AddX(this Vector2 vector, float x)
        {
            return new Vector2(vector.x + x, vector.y);
        }

        public static Vector2 AddY(this Vector2 vector, float y)
        {
            return new Vector2(vector.x, vector.y + y);
        }

        /// <summary>
        /// Drops z, so (1, 2, 3) becomes (1, 2).
        /// </summary>
        public static Vector2 ToVec2(this Vector3 vector)
        {
            return new Vector2(vector.x, vector.y);
        }

        /// <summary>
        /// Sets z to 0, so ToVec2 followed by ToVec3 gives (1, 2, 0) from (1, 2, 3).
        /// </summary>
        public static Vector3 ToVec3(this Vector2 vector)
        {
            return new Vector3(vector.x, vector.y, 0f);
        }
    }
}
