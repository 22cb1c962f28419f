// What Unity's scene and prefab files do for the start: objects, components and serialized field values, set in code.
using System;
using System.Reflection;
using StandIn;
using UnityEngine;

namespace Host
{
    public static class Build
    {
        /// <summary>A new active object, under parent when one is given.</summary>
        public static GameObject Object(string name, Transform parent = null)
        {
            var gameObject = new GameObject(name);
            if (parent != null)
            {
                gameObject.transform.SetParent(parent, false);
            }
            return gameObject;
        }

        /// <summary>A new object under parent with a component of type T, its serialized fields set by init.</summary>
        public static T Object<T>(string name, Transform parent = null, Action<T> init = null) where T : Component
        {
            return Add(Object(name, parent), init);
        }

        public static T Add<T>(GameObject gameObject, Action<T> init = null) where T : Component
        {
            T component = gameObject.GetComponent<T>() ?? gameObject.AddComponent<T>();
            init?.Invoke(component);
            return component;
        }

        /// <summary>A prefab asset registered under its name, as the data's references name it.</summary>
        public static GameObject Prefab(string name)
        {
            GameObject prefab = Engine.CreatePrefab(name);
            Engine.Prefabs[name] = prefab;
            return prefab;
        }

        /// <summary>Sets a serialized field (private ones too, as a scene file would), looked up on the type and its bases.</summary>
        public static T Set<T>(this T target, string field, object value)
        {
            Field(target, field).SetValue(target, value);
            return target;
        }

        public static object Get(this object target, string field)
        {
            return Field(target, field).GetValue(target);
        }

        /// <summary>The instance field of that name (or the backing field of that auto-property) on the type and its bases.</summary>
        static FieldInfo Field(object target, string field)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    ?? type.GetField($"<{field}>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    return info;
                }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }
    }
}
