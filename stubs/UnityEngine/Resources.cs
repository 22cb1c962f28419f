// Stand-in for the Unity engine (UnityEngine): Resources, loading assets from JSON files under <output>/Resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static SortedDictionary<string, string> s_Files;
        private static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

        internal static string Root
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        // Resources path ("Items/Hammer") -> file.
        private static SortedDictionary<string, string> Files
        {
            get
            {
                if (s_Files is null)
                {
                    s_Files = new SortedDictionary<string, string>(StringComparer.Ordinal);
                    if (Directory.Exists(Root))
                    {
                        foreach (string file in Directory.EnumerateFiles(Root, "*.json", SearchOption.AllDirectories))
                        {
                            string path = Path.GetRelativePath(Root, file).Replace('\\', '/');
                            s_Files[path.Substring(0, path.Length - ".json".Length)] = file;
                        }
                    }
                }
                return s_Files;
            }
        }

        // A new play session loads its assets afresh: the old instances count as destroyed.
        internal static void ClearCache()
        {
            foreach (Object asset in s_Loaded.Values)
            {
                asset.m_Destroyed = true;
            }
            s_Loaded.Clear();
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (Files.ContainsKey(path))
            {
                Object asset = LoadFile(path);
                return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
            }
            // Bare asset names also match, in key order; Unity matches only the full path under
            // Resources.
            foreach (string candidate in Files.Keys)
            {
                if (AssetName(candidate) == path)
                {
                    Object asset = LoadFile(candidate);
                    if (systemTypeInstance.IsInstanceOfType(asset))
                    {
                        return asset;
                    }
                }
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            // A path that names a file yields nothing here; Unity's LoadAll returns that one
            // asset.
            string prefix = path.Length == 0 || path.EndsWith("/") ? path : path + "/";
            return Files.Keys.Where(p => p.StartsWith(prefix, StringComparison.Ordinal)).Select(LoadFile).OfType<T>().ToArray();
        }

        private static string AssetName(string path)
        {
            return path.Substring(path.LastIndexOf('/') + 1);
        }

        private static Object LoadFile(string path)
        {
            if (s_Loaded.TryGetValue(path, out Object cached))
            {
                return cached;
            }
            JObject json = JObject.Parse(File.ReadAllText(Files[path]));
            string typeName = (string)json["$type"];
            Type type = FindType(typeName);
            if (type is null || !typeof(Object).IsAssignableFrom(type))
            {
                Debug.LogError("Resources: " + path + ": unknown asset type '" + typeName + "'");
                s_Loaded[path] = null;
                return null;
            }
            var asset = (Object)SerializedFields.New(type);
            asset.name = AssetName(path);
            s_Loaded[path] = asset;
            SerializedFields.Populate(asset, json, "Resources/" + path);
            EngineCore.AssetLoaded(asset);
            return asset;
        }

        private static Type FindType(string fullName)
        {
            if (fullName is null)
            {
                return null;
            }
            if (!s_Types.TryGetValue(fullName, out Type type))
            {
                foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    type = assembly.GetType(fullName);
                    if (type is not null)
                    {
                        break;
                    }
                }
                s_Types[fullName] = type;
            }
            return type;
        }

        // A string in an asset naming an Object: a registered prefab first, else a Resources asset by path or name.
        internal static Object ResolveReference(string reference, Type type, string context)
        {
            if (StandIn.Engine.Prefabs.TryGetValue(reference, out Object prefab) && prefab is not null)
            {
                if (type.IsInstanceOfType(prefab))
                {
                    return prefab;
                }
                if (prefab is GameObject go && typeof(Component).IsAssignableFrom(type))
                {
                    return go.GetComponent(type);
                }
                if (prefab is Component c && type == typeof(GameObject))
                {
                    return c.gameObject;
                }
            }
            Object asset = Load(reference, type);
            if (asset is null)
            {
                Debug.LogWarning(context + ": no prefab or asset '" + reference + "' of type " + type.Name);
            }
            return asset;
        }
    }
}
