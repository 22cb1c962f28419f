/*
 * Extension methods that return a copy of a Color with one channel replaced. For example,
 * Color.red.WithA(0.5f) gives (1, 0, 0, 0.5).
 */
using UnityEngine;

namespace UtilityModule
{
    public static class ColorExtensions
    {
        public static Color WithR(this Color c, float r)
        {
            return new Color(r, c.g, c.b, c.a);
        }

        public static Color WithG(this Color c, float g)
        {
            return new Color(c.r, g, c.b, c.a);
        }

        public static Color WithB(this Color c, float b)
        {
            return new Color(c.r, c.g, b, c.a);
        }

        public static Color WithA(this Color c, float a)
        {
            return new Color(c.r, c.g, c.b, a);
        }
    }
}
