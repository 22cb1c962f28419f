using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Framework
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }
    }

    public static class CollectionExtensions
    {
        /// <summary>
        /// A uniformly chosen element (UnityEngine.Random); default when the list is empty.
        /// </summary>
        public static T ChooseRandom<T>(this IList<T> list)
        {
            return list.Count == 0 ? default : list[UnityEngine.Random.Range(0, list.Count)];
        }

        /// <summary>
        /// The element at index, clamped to the list's bounds; default when the list is empty.
        /// </summary>
        public static T GetClamped<T>(this IList<T> list, int index)
        {
            return list.Count == 0 ? default : list[Math.Clamp(index, 0, list.Count - 1)];
        }

        /// <summary>
        /// index modulo count, never negative: -1 gives count - 1.
        /// </summary>
        public static int WrapIndex(this int index, int count)
        {
            return count <= 0 ? 0 : ((index % count) + count) % count;
        }

        /// <summary>
        /// A new array: the elements of array (none if null), then element.
        /// </summary>
        public static T[] WithAddedElement<T>(this T[] array, T element)
        {
            T[] result = new T[(array?.Length ?? 0) + 1];
            array?.CopyTo(result, 0);
            result[result.Length - 1] = element;
            return result;
        }

        public static int IndexOf<T>(this T[] array, T value)
        {
            return Array.IndexOf(array, value);
        }

        // GetKeys()[i] and GetValues()[i] belong to one entry: a dictionary enumerates both in the same order.
        public static TKey[] GetKeys<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
        {
            return dictionary.Keys.ToArray();
        }

        public static TValue[] GetValues<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
        {
            return dictionary.Values.ToArray();
        }
    }

    public static class TypeExtensions
    {
        /// <summary>
        /// Every type deriving from (or implementing) baseType, itself excluded, from the loaded
        /// assemblies that can hold one (baseType's and those referencing it), ordered by full name.
        /// </summary>
        public static IEnumerable<Type> GetAllSubtypesInUnityAssemblies(this Type baseType, bool includeAbstract)
        {
            string baseAssembly = baseType.Assembly.FullName;
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && (a == baseType.Assembly || a.GetReferencedAssemblies().Any(r => r.FullName == baseAssembly)))
                .SelectMany(GetLoadableTypes)
                .Where(t => t != baseType && baseType.IsAssignableFrom(t) && (includeAbstract || !t.IsAbstract))
                .OrderBy(t => t.FullName, StringComparer.Ordinal)
                .ToList();
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                return exception.Types.Where(t => t != null);
            }
        }
    }

    public static class UnityExtensions
    {
        public static Vector3 WithX(this Vector3 vector, float x)
        {
            return new Vector3(x, vector.y, vector.z);
        }

        public static Vector3 WithY(this Vector3 vector, float y)
        {
            return new Vector3(vector.x, y, vector.z);
        }

        public static Vector3 WithZ(this Vector3 vector, float z)
        {
            return new Vector3(vector.x, vector.y, z);
        }

        public static Color WithAlpha(this Color color, float alpha)
        {
            return UtilityModule.ColorExtensions.WithA(color, alpha);
        }

        /// <summary>
        /// Puts material in slot index of the renderer's materials, adding slots when there are fewer.
        /// </summary>
        public static void SetMaterial(this Renderer renderer, Material material, int index)
        {
            Material[] materials = renderer.materials;
            if (index >= materials.Length)
            {
                Array.Resize(ref materials, index + 1);
            }
            materials[index] = material;
            renderer.materials = materials;
        }
    }
}
