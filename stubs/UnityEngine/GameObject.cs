// Stand-in for the Unity engine (UnityEngine): GameObject, its components, activation and scene membership.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_IsAsset;
        internal SceneData m_Scene;
        private string m_Tag = "Untagged";

        public GameObject(string name) : this(name, false)
        {
            AddTransform(typeof(Transform));
        }

        internal GameObject(string name, bool asset)
        {
            m_Name = name;
            m_IsAsset = asset;
            if (!asset)
            {
                EngineCore.Register(this, EngineCore.ActiveScene);
            }
        }

        internal Transform AddTransform(Type type)
        {
            var t = (Transform)Activator.CreateInstance(type, true);
            t.m_GameObject = this;
            m_Components.Insert(0, t);
            return t;
        }

        public Transform transform
        {
            get { return (Transform)m_Components[0]; }
        }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t is not null; t = t.m_Parent)
                {
                    if (!t.m_GameObject.m_ActiveSelf)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public string tag
        {
            get { return m_Tag; }
            // Any string is taken here; Unity throws for a tag not defined in the tag manager.
            set { m_Tag = value; }
        }

        /// <summary>
        /// Any int is kept; Unity only accepts layers 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public bool CompareTag(string tag)
        {
            return m_Tag == tag;
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            EngineCore.HierarchyActiveChanged(this, was);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                return EngineCore.ReplaceTransform(this, componentType);
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            EngineCore.ComponentAdded(c);
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, true, found);
            return found.Count > 0 ? found[0] : default;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, false, found);
            return found.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            return GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = transform; t is not null; t = t.m_Parent)
            {
                if (includeInactive || t.m_GameObject.activeInHierarchy)
                {
                    T c = t.m_GameObject.GetComponent<T>();
                    if (c != null)
                    {
                        return c;
                    }
                }
            }
            return default;
        }

        // Depth-first, self first; inactive objects (and their children) skipped unless includeInactive.
        private static bool Collect<T>(Transform t, bool includeInactive, bool firstOnly, List<T> found)
        {
            GameObject go = t.m_GameObject;
            if (!includeInactive && !go.activeInHierarchy)
            {
                return false;
            }
            foreach (Component c in go.m_Components)
            {
                if (!c.m_Destroyed && c is T match)
                {
                    found.Add(match);
                    if (firstOnly)
                    {
                        return true;
                    }
                }
            }
            foreach (Transform child in t.m_Children)
            {
                if (Collect(child, includeInactive, firstOnly, found) && firstOnly)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
