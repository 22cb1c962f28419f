// Stand-in for MoreMountains.Tools (Feel's tool library): imported by src but nothing from it is called.
namespace MoreMountains.Tools
{
    public static class MMMaths
    {
        public static float Remap(float x, float a, float b, float c, float d) => c + (x - a) * (d - c) / (b - a);
    }
}
