// Stand-in for the Unity engine (UnityEngine): the engine's object registry, lifecycle messages, destruction and cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        internal string name;
        internal int handle;
    }

    // The lifecycle messages a script type declares (the most-derived declaration, private ones in base classes too).
    internal sealed class MessageTable
    {
        internal MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit;
        internal MethodInfo OnMouseDown, OnMouseOver, OnMouseExit;
    }

    internal static partial class EngineCore
    {
        internal const double TimeEpsilon = 1e-6;

        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<SceneData> Scenes = new List<SceneData>();
        internal static SceneData ActiveScene;
        internal static SceneData DontDestroyScene;
        internal static int NextSceneHandle;
        internal static bool Loading;

        private static readonly Dictionary<Type, MessageTable> s_Messages = new Dictionary<Type, MessageTable>();
        private static readonly List<Object> s_DestroyQueue = new List<Object>();
        private static readonly List<(Object obj, double due)> s_TimedDestroys = new List<(Object, double)>();

        internal static MessageTable Messages(Type type)
        {
            if (!s_Messages.TryGetValue(type, out MessageTable table))
            {
                table = new MessageTable();
                foreach (FieldInfo slot in typeof(MessageTable).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                {
                    slot.SetValue(table, FindMessage(type, slot.Name));
                }
                s_Messages[type] = table;
            }
            return table;
        }

        private static MethodInfo FindMessage(Type type, string name)
        {
            for (Type t = type; t is not null && !IsCoreType(t); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m is not null)
                {
                    return m;
                }
            }
            return null;
        }

        internal static bool IsCoreType(Type t)
        {
            return t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(GameObject);
        }

        // Calls a message; an exception is logged and the caller carries on, as in Unity.
        internal static object Send(MethodInfo method, object target)
        {
            if (method is null)
            {
                return null;
            }
            try
            {
                return method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        // ---- registry ----

        internal static void Register(GameObject go, SceneData scene)
        {
            go.m_Scene = scene;
            Objects.Add(go);
            foreach (Component c in go.m_Components)
            {
                if (c is MonoBehaviour mb)
                {
                    Behaviours.Add(mb);
                }
            }
        }

        private static void RegisterTree(GameObject go, SceneData scene)
        {
            go.m_IsAsset = false;
            Register(go, scene);
            foreach (Transform child in go.transform.m_Children)
            {
                RegisterTree(child.m_GameObject, scene);
            }
        }

        private static void SetTreeState(GameObject go, bool asset, SceneData scene)
        {
            if (go.m_IsAsset != asset)
            {
                if (asset)
                {
                    Objects.Remove(go);
                    Behaviours.RemoveAll(b => b.m_GameObject == (object)go);
                    go.m_IsAsset = true;
                }
                else
                {
                    go.m_IsAsset = false;
                    Register(go, scene);
                }
            }
            go.m_Scene = asset ? null : scene;
            foreach (Transform child in go.transform.m_Children)
            {
                SetTreeState(child.m_GameObject, asset, scene);
            }
        }

        internal static int RootIndex(Transform t)
        {
            int i = 0;
            foreach (GameObject go in Objects)
            {
                if (go == (object)t.m_GameObject)
                {
                    return i;
                }
                if (go.transform.m_Parent is null && go.m_Scene == t.m_GameObject.m_Scene)
                {
                    i++;
                }
            }
            return 0;
        }

        internal static GameObject[] Roots(SceneData scene)
        {
            var roots = new List<GameObject>();
            foreach (GameObject go in Objects)
            {
                if (!go.m_Destroyed && go.m_Scene == scene && go.transform.m_Parent is null)
                {
                    roots.Add(go);
                }
            }
            return roots.ToArray();
        }

        internal static List<T> FindObjects<T>(bool includeInactive, bool firstOnly) where T : Object
        {
            var found = new List<T>();
            foreach (GameObject go in Objects.ToArray())
            {
                if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy))
                {
                    continue;
                }
                if (go is T asT)
                {
                    found.Add(asT);
                }
                foreach (Component c in go.m_Components)
                {
                    if (!c.m_Destroyed && c is T match)
                    {
                        found.Add(match);
                    }
                }
                if (firstOnly && found.Count > 0)
                {
                    break;
                }
            }
            return found;
        }

        // ---- activation ----

        // Awake (once) and OnEnable for a script on an object active in the hierarchy; deferred while a scene builds.
        internal static void Activate(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.m_Destroyed || Loading || mb.m_GameObject.m_IsAsset)
            {
                return;
            }
            GameObject go = mb.m_GameObject;
            if (!go.activeInHierarchy)
            {
                return;
            }
            MessageTable messages = Messages(mb.GetType());
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Send(messages.Awake, mb);
            }
            if (mb.m_Enabled && !mb.m_OnEnableCalled && !mb.m_Destroyed && go.activeInHierarchy)
            {
                mb.m_OnEnableCalled = true;
                Send(messages.OnEnable, mb);
            }
        }

        internal static void ActivateTree(GameObject go)
        {
            if (go.m_Destroyed || !go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.m_Components.ToArray())
            {
                Activate(c);
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                ActivateTree(child.m_GameObject);
            }
        }

        private static void Disable(MonoBehaviour mb)
        {
            if (mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = false;
                Send(Messages(mb.GetType()).OnDisable, mb);
            }
        }

        // The tree left the active hierarchy: OnDisable, and its coroutines stop.
        private static void DeactivateTree(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    Disable(mb);
                    StopCoroutines(mb, r => true);
                }
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                DeactivateTree(child.m_GameObject);
            }
        }

        internal static void HierarchyActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (go.m_IsAsset || now == wasActive)
            {
                return;
            }
            if (now)
            {
                ActivateTree(go);
            }
            else
            {
                DeactivateTree(go);
            }
        }

        internal static void Reparented(GameObject go, bool wasActive)
        {
            Transform parent = go.transform.m_Parent;
            bool wasAsset = go.m_IsAsset;
            if (parent is not null)
            {
                SetTreeState(go, parent.m_GameObject.m_IsAsset, parent.m_GameObject.m_Scene);
            }
            if (wasAsset && !go.m_IsAsset)
            {
                ActivateTree(go);
            }
            else
            {
                HierarchyActiveChanged(go, wasActive);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb.m_GameObject is null || mb.m_GameObject.m_IsAsset || mb.m_Destroyed)
            {
                return;
            }
            if (mb.m_Enabled)
            {
                Activate(mb);
            }
            else
            {
                Disable(mb);
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (c.m_GameObject.m_IsAsset)
            {
                return;
            }
            if (c is MonoBehaviour mb)
            {
                Behaviours.Add(mb);
            }
            Activate(c);
        }

        internal static Transform ReplaceTransform(GameObject go, Type type)
        {
            Transform old = go.transform;
            if (old.GetType() == type)
            {
                return old;
            }
            go.m_Components.RemoveAt(0);
            Transform t = go.AddTransform(type);
            t.m_LocalPosition = old.m_LocalPosition;
            t.m_LocalRotation = old.m_LocalRotation;
            t.m_LocalScale = old.m_LocalScale;
            t.m_Parent = old.m_Parent;
            if (old.m_Parent is not null)
            {
                List<Transform> siblings = old.m_Parent.m_Children;
                siblings[siblings.IndexOf(old)] = t;
            }
            foreach (Transform child in old.m_Children)
            {
                child.m_Parent = t;
                t.m_Children.Add(child);
            }
            old.m_Children.Clear();
            old.m_Destroyed = true;
            return t;
        }

        internal static void AssetLoaded(Object asset)
        {
            if (asset is ScriptableObject)
            {
                MessageTable messages = Messages(asset.GetType());
                Send(messages.Awake, asset);
                Send(messages.OnEnable, asset);
            }
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.m_GameObject;
            if (go is null || go.m_IsAsset || go.m_Destroyed)
            {
                return;
            }
            if (go.transform.m_Parent is not null)
            {
                Debug.LogWarning("DontDestroyOnLoad ignored: " + go.name + " is not a root object.");
                return;
            }
            SetTreeState(go, false, DontDestroyScene);
        }

        // ---- destruction ----

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (Object.IsDead(obj))
            {
                return;
            }
            if (delay > 0f)
            {
                s_TimedDestroys.Add((obj, Time.s_Time + delay));
            }
            else if (!s_DestroyQueue.Contains(obj))
            {
                s_DestroyQueue.Add(obj);
            }
        }

        internal static void FlushDestroyQueue()
        {
            for (int i = s_TimedDestroys.Count - 1; i >= 0; i--)
            {
                if (Time.s_Time + TimeEpsilon >= s_TimedDestroys[i].due)
                {
                    QueueDestroy(s_TimedDestroys[i].obj, 0f);
                    s_TimedDestroys.RemoveAt(i);
                }
            }
            while (s_DestroyQueue.Count > 0)
            {
                Object[] batch = s_DestroyQueue.ToArray();
                s_DestroyQueue.Clear();
                foreach (Object o in batch)
                {
                    DestroyNow(o);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsDead(obj))
            {
                return;
            }
            switch (obj)
            {
                case GameObject go:
                    DestroyObjects(new List<GameObject> { go });
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not allowed (" + t.name + ").");
                    break;
                case Component c:
                    if (c is MonoBehaviour mb)
                    {
                        Disable(mb);
                        StopCoroutines(mb, r => true);
                        if (mb.m_Awoken)
                        {
                            Send(Messages(mb.GetType()).OnDestroy, mb);
                        }
                        Behaviours.Remove(mb);
                    }
                    c.m_GameObject.m_Components.Remove(c);
                    c.m_Destroyed = true;
                    break;
                default:
                    MessageTable messages = Messages(obj.GetType());
                    if (obj is ScriptableObject)
                    {
                        Send(messages.OnDisable, obj);
                        Send(messages.OnDestroy, obj);
                    }
                    obj.m_Destroyed = true;
                    break;
            }
        }

        // OnDisable for all, then OnDestroy for all that were awoken, then the objects go.
        internal static void DestroyObjects(List<GameObject> roots)
        {
            var all = new List<GameObject>();
            foreach (GameObject root in roots)
            {
                if (!root.m_Destroyed)
                {
                    Gather(root, all);
                }
            }
            foreach (GameObject go in all)
            {
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (c is MonoBehaviour mb)
                    {
                        Disable(mb);
                        StopCoroutines(mb, r => true);
                    }
                }
            }
            foreach (GameObject go in all)
            {
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed)
                    {
                        mb.m_Awoken = false;
                        Send(Messages(mb.GetType()).OnDestroy, mb);
                    }
                }
            }
            var gone = new HashSet<GameObject>(all);
            foreach (GameObject go in all)
            {
                go.m_Destroyed = true;
                foreach (Component c in go.m_Components)
                {
                    c.m_Destroyed = true;
                }
                Transform t = go.transform;
                if (t.m_Parent is not null && !gone.Contains(t.m_Parent.m_GameObject))
                {
                    t.m_Parent.m_Children.Remove(t);
                }
            }
            Objects.RemoveAll(gone.Contains);
            Behaviours.RemoveAll(b => b.m_Destroyed);
        }

        private static void Gather(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform child in go.transform.m_Children)
            {
                Gather(child.m_GameObject, all);
            }
        }

        internal static void ClearDestroyQueues()
        {
            s_DestroyQueue.Clear();
            s_TimedDestroys.Clear();
        }

        // ---- instantiation ----

        internal static Object Instantiate(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
        {
            if (Object.IsDead(original))
            {
                throw new ArgumentException("Instantiate was given a null or destroyed object.");
            }
            var map = new Dictionary<Object, Object>();
            if (original is ScriptableObject || !(original is GameObject || original is Component))
            {
                Object copy = (Object)SerializedFields.New(original.GetType());
                map[original] = copy;
                SerializedFields.CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                AssetLoaded(copy);
                return copy;
            }
            GameObject source = original as GameObject ?? ((Component)original).m_GameObject;
            GameObject clone = CloneTree(source, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component)
                {
                    SerializedFields.CopyFields(pair.Key, pair.Value, map);
                }
            }
            clone.m_Name = source.m_Name + "(Clone)";
            Transform ct = clone.transform;
            if (parent is not null)
            {
                ct.m_Parent = parent;
                parent.m_Children.Add(ct);
            }
            if (placed)
            {
                ct.position = position;
                ct.rotation = rotation;
            }
            else if (parent is null && source.transform.m_Parent is not null)
            {
                ct.m_LocalPosition = source.transform.position;
                ct.m_LocalRotation = source.transform.rotation;
            }
            if (parent is null || !parent.m_GameObject.m_IsAsset)
            {
                RegisterTree(clone, parent is null ? ActiveScene : parent.m_GameObject.m_Scene);
                ActivateTree(clone);
            }
            return map[original is GameObject ? source : original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.m_Name, true);
            go.m_ActiveSelf = source.m_ActiveSelf;
            go.layer = source.layer;
            go.tag = source.tag;
            map[source] = go;
            foreach (Component c in source.m_Components)
            {
                if (c.m_Destroyed)
                {
                    continue;
                }
                Component copy;
                if (c is Transform st)
                {
                    Transform t = go.AddTransform(c.GetType());
                    t.m_LocalPosition = st.m_LocalPosition;
                    t.m_LocalRotation = st.m_LocalRotation;
                    t.m_LocalScale = st.m_LocalScale;
                    copy = t;
                }
                else
                {
                    copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy.m_GameObject = go;
                    go.m_Components.Add(copy);
                }
                if (c is Behaviour b)
                {
                    ((Behaviour)copy).m_Enabled = b.m_Enabled;
                }
                map[c] = copy;
            }
            foreach (Transform child in source.transform.m_Children)
            {
                GameObject childClone = CloneTree(child.m_GameObject, map);
                childClone.transform.m_Parent = go.transform;
                go.transform.m_Children.Add(childClone.transform);
            }
            return go;
        }

        // ---- coroutines ----

        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine is null)
            {
                Debug.LogError("StartCoroutine: routine is null");
                return null;
            }
            if (!owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("StartCoroutine on the inactive object '" + owner.name + "': the coroutine does not run.");
                return null;
            }
            var c = new Coroutine(owner, routine);
            Coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine c in Coroutines)
            {
                if (c.m_Owner == (object)owner && !c.m_Done && match(c))
                {
                    c.m_Done = true;
                }
            }
        }

        // Runs the routine to its next yield; a nested IEnumerator runs at once, and its parent resumes when it ends.
        internal static void Step(Coroutine c)
        {
            c.m_Running = true;
            try
            {
                while (!c.m_Done)
                {
                    IEnumerator top = c.m_Stack[c.m_Stack.Count - 1];
                    bool moved;
                    try
                    {
                        moved = top.MoveNext();
                    }
                    catch (Exception e)
                    {
                        c.m_Done = true;
                        Debug.LogException(e);
                        return;
                    }
                    if (c.m_Done)
                    {
                        return;
                    }
                    if (!moved)
                    {
                        c.m_Stack.RemoveAt(c.m_Stack.Count - 1);
                        c.m_Done = c.m_Stack.Count == 0;
                        continue;
                    }
                    object yielded = top.Current;
                    c.m_YieldFrame = Time.s_FrameCount;
                    switch (yielded)
                    {
                        case WaitForSeconds w:
                            c.m_Wait = Coroutine.Wait.Seconds;
                            c.m_Until = Time.s_Time + w.m_Seconds;
                            return;
                        case WaitForEndOfFrame:
                            c.m_Wait = Coroutine.Wait.EndOfFrame;
                            return;
                        case Coroutine other:
                            if (other.m_Done)
                            {
                                continue;
                            }
                            c.m_Wait = Coroutine.Wait.Routine;
                            c.m_WaitFor = other;
                            return;
                        case IEnumerator nested:
                            c.m_Stack.Add(nested);
                            continue;
                        // Any other value waits one frame here, AsyncOperation and
                        // WaitForFixedUpdate included; Unity waits for the operation to finish or
                        // for the next physics step.
                        default:
                            c.m_Wait = Coroutine.Wait.NextFrame;
                            return;
                    }
                }
            }
            finally
            {
                c.m_Running = false;
            }
            // Ended: a routine waiting on this one resumes at once.
            foreach (Coroutine waiter in Coroutines.ToArray())
            {
                if (!waiter.m_Done && !waiter.m_Running && waiter.m_Wait == Coroutine.Wait.Routine && waiter.m_WaitFor == c)
                {
                    waiter.m_Wait = Coroutine.Wait.NextFrame;
                    Step(waiter);
                }
            }
        }

        internal static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in Coroutines.ToArray())
            {
                if (c.m_Done || c.m_Running || (c.m_Wait == Coroutine.Wait.EndOfFrame) != endOfFrame)
                {
                    continue;
                }
                if (Object.IsDead(c.m_Owner) || !c.m_Owner.m_GameObject.activeInHierarchy)
                {
                    c.m_Done = true;
                    continue;
                }
                bool due = endOfFrame ? c.m_YieldFrame <= Time.s_FrameCount : c.m_YieldFrame < Time.s_FrameCount && (c.m_Wait == Coroutine.Wait.NextFrame
                    || (c.m_Wait == Coroutine.Wait.Seconds && Time.s_Time + TimeEpsilon >= c.m_Until)
                    || (c.m_Wait == Coroutine.Wait.Routine && c.m_WaitFor.m_Done));
                if (due)
                {
                    Step(c);
                }
            }
            Coroutines.RemoveAll(c => c.m_Done);
        }
    }
}
