// Stand-in for Odin Inspector's utilities (Sirenix.Utilities): the Unity-aware null check.
namespace Sirenix.Utilities
{
    public static class UnityExtensions
    {
        /// <summary>True for null and for a destroyed UnityEngine.Object.</summary>
        public static bool SafeIsUnityNull(this object obj)
        {
            return obj is null || (obj is UnityEngine.Object o && o == null);
        }
    }
}
