// Stand-in for the Unity engine (UnityEngine): serialized fields, as Instantiate copies them and the JSON asset loader fills them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    internal static class SerializedFields
    {
        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        // Public or [SerializeField] instance fields of serializable types, base classes included (core engine types excluded).
        internal static FieldInfo[] Fields(Type type)
        {
            if (!s_Fields.TryGetValue(type, out FieldInfo[] fields))
            {
                var list = new List<FieldInfo>();
                for (Type t = type; t is not null && !EngineCore.IsCoreType(t) && !IsSystemType(t); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializable(f.FieldType, true))
                        {
                            list.Add(f);
                        }
                    }
                }
                fields = list.ToArray();
                s_Fields[type] = fields;
            }
            return fields;
        }

        private static bool IsSystemType(Type t)
        {
            return t.Namespace is not null && (t.Namespace == "System" || t.Namespace.StartsWith("System.", StringComparison.Ordinal));
        }

        // Fields typed object are a stand-in extension (kept by reference, remapped if they hold an Object).
        internal static bool IsSerializable(Type t, bool allowCollection)
        {
            if (t == typeof(object) || t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return allowCollection && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), false);
            }
            if (IsList(t))
            {
                return allowCollection && IsSerializable(t.GetGenericArguments()[0], false);
            }
            if (IsSystemType(t) || t.IsPointer || typeof(Delegate).IsAssignableFrom(t))
            {
                return false;
            }
            // Value types count as serializable here without [Serializable], unlike Unity, which
            // serializes a custom struct only when it carries that attribute.
            return t.IsValueType || (!t.IsAbstract && !t.IsInterface && t.IsDefined(typeof(SerializableAttribute), false));
        }

        private static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        private static bool IsPlainValue(Type t)
        {
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || (t.IsValueType && t.Namespace == "UnityEngine");
        }

        internal static object New(Type t)
        {
            if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) is not null)
            {
                return Activator.CreateInstance(t, true);
            }
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        // ---- Instantiate: deep copy, Object references inside the cloned tree remapped ----

        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth = 0)
        {
            (source as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            foreach (FieldInfo f in Fields(source.GetType()))
            {
                f.SetValue(target, Copy(f.GetValue(source), map, depth));
            }
            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        private static object Copy(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value is null)
            {
                // A null field stays null in the clone, unlike Unity, which gives a field of a
                // [Serializable] class a new default instance instead of null.
                return null;
            }
            if (value is Object o)
            {
                return map.TryGetValue(o, out Object clone) ? clone : o;
            }
            Type t = value.GetType();
            if (IsPlainValue(t))
            {
                return value;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(Copy(array.GetValue(i), map, depth), i);
                }
                return copy;
            }
            if (IsList(t))
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value)
                {
                    copy.Add(Copy(item, map, depth));
                }
                return copy;
            }
            // Past ten levels the nested value is shared with the source by reference, unlike
            // Unity, which stops serializing beyond its depth limit.
            if (depth >= 10 || !IsSerializable(t, false))
            {
                return value;
            }
            object result = t.IsValueType ? value : New(t);
            CopyFields(value, result, map, depth + 1);
            return result;
        }

        // ---- JSON assets: field values from a JSON object ----

        internal static void Populate(object target, JObject json, string context)
        {
            Type type = target.GetType();
            FieldInfo[] fields = Fields(type);
            foreach (JProperty property in json.Properties())
            {
                if (property.Name == "$type")
                {
                    continue;
                }
                FieldInfo field = Array.Find(fields, f => f.Name == property.Name);
                if (field is not null)
                {
                    field.SetValue(target, Convert(property.Value, field.FieldType, field.GetValue(target), context));
                    continue;
                }
                PropertyInfo prop = type.GetProperty(property.Name, BindingFlags.Instance | BindingFlags.Public);
                if (prop is not null && prop.CanWrite && type.IsValueType)
                {
                    prop.SetValue(target, Convert(property.Value, prop.PropertyType, null, context));
                    continue;
                }
                Debug.LogWarning(context + ": " + type.FullName + " has no serialized field '" + property.Name + "'");
            }
            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        internal static object Convert(JToken token, Type t, object existing, string context)
        {
            if (token is null || token.Type == JTokenType.Null)
            {
                return t.IsValueType ? Activator.CreateInstance(t) : null;
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                return Resources.ResolveReference((string)token, t, context);
            }
            if (t.IsArray || IsList(t))
            {
                Type element = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = (JArray)token;
                IList list = t.IsArray ? Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < items.Count; i++)
                {
                    object item = Convert(items[i], element, null, context);
                    if (t.IsArray)
                    {
                        list[i] = item;
                    }
                    else
                    {
                        list.Add(item);
                    }
                }
                return list;
            }
            if (t.IsEnum)
            {
                return token.Type == JTokenType.String ? Enum.Parse(t, (string)token, true) : Enum.ToObject(t, token.ToObject<long>());
            }
            if (token is JObject json && t != typeof(object) && IsSerializable(t, false) && !IsSystemType(t))
            {
                object target = existing ?? New(t);
                Populate(target, json, context);
                return target;
            }
            return token.ToObject(t);
        }
    }
}
