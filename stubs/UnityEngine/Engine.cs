// Stand-in for the Unity engine (UnityEngine): the engine driver (frames, scene loads, input, main-thread context).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace UnityEngine
{
    internal static partial class EngineCore
    {
        internal static bool InFrame;
        private static bool s_LoadingScene;

        static EngineCore()
        {
            Reset();
        }
        private static (string name, LoadSceneMode mode)? s_PendingScene;
        internal static readonly List<MethodInfo> AfterSceneLoadMethods = new List<MethodInfo>();

        internal static void RequestSceneLoad(string name, LoadSceneMode mode)
        {
            s_PendingScene = (name, mode);
            // Outside a frame the load runs at once; Unity always loads at the next frame.
            if (!InFrame && !s_LoadingScene)
            {
                RunPendingSceneLoads();
            }
        }

        internal static void RunPendingSceneLoads()
        {
            while (s_PendingScene is (string name, LoadSceneMode mode))
            {
                s_PendingScene = null;
                LoadSceneNow(name, mode);
            }
        }

        // Unload (Single), build the scene while Awake/OnEnable wait, then Awake/OnEnable for all, then sceneLoaded.
        private static void LoadSceneNow(string name, LoadSceneMode mode)
        {
            s_LoadingScene = true;
            try
            {
                if (mode == LoadSceneMode.Single)
                {
                    // The pointer's screen position now shows the new scene, not what it was over (kept objects too).
                    StandIn.Engine.PointerTarget = null;
                    DestroyObjects(Objects.Where(go => go.m_Scene != DontDestroyScene && go.transform.m_Parent is null).ToList());
                    Scenes.Clear();
                }
                var scene = new SceneData { name = name, handle = ++NextSceneHandle };
                Scenes.Add(scene);
                SceneData previousActive = ActiveScene;
                ActiveScene = scene;
                Loading = true;
                try
                {
                    if (StandIn.Engine.SceneBuilders.TryGetValue(name, out Action build))
                    {
                        build();
                    }
                    else
                    {
                        Debug.LogError("Scene '" + name + "' couldn't be loaded: no scene builder for it.");
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                finally
                {
                    Loading = false;
                    ActiveScene = mode == LoadSceneMode.Single ? scene : previousActive;
                }
                foreach (GameObject go in Objects.ToArray())
                {
                    ActivateTreeShallow(go);
                }
                SceneManager.RaiseSceneLoaded(new Scene(scene), mode);
                MethodInfo[] initMethods = AfterSceneLoadMethods.ToArray();
                AfterSceneLoadMethods.Clear();
                foreach (MethodInfo m in initMethods)
                {
                    Send(m, null);
                }
            }
            finally
            {
                s_LoadingScene = false;
            }
        }

        private static void ActivateTreeShallow(GameObject go)
        {
            if (!go.m_Destroyed && go.activeInHierarchy)
            {
                foreach (Component c in go.m_Components.ToArray())
                {
                    Activate(c);
                }
            }
        }

        internal static void Reset()
        {
            InFrame = false;
            Loading = false;
            s_LoadingScene = false;
            s_PendingScene = null;
            DestroyObjects(Objects.Where(go => go.transform.m_Parent is null).ToList());
            Objects.Clear();
            Behaviours.Clear();
            Coroutines.Clear();
            ClearDestroyQueues();
            AfterSceneLoadMethods.Clear();
            Scenes.Clear();
            DontDestroyScene = new SceneData { name = "DontDestroyOnLoad", handle = -1 };
            ActiveScene = new SceneData { name = "Untitled", handle = ++NextSceneHandle };
            Scenes.Add(ActiveScene);
        }

        internal static void SendMouseMessages(ref GameObject hovered)
        {
            Collider collider = Physics.PointerCollider();
            GameObject target = collider == null ? null : collider.gameObject;
            if (hovered != null && hovered != target)
            {
                SendToAll(hovered, t => t.OnMouseExit);
            }
            // OnMouseEnter, OnMouseUp and OnMouseDrag are never sent here, unlike Unity, which
            // sends them.
            if (target != null)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    SendToAll(target, t => t.OnMouseDown);
                }
                SendToAll(target, t => t.OnMouseOver);
            }
            hovered = target;
        }

        private static void SendToAll(GameObject go, Func<MessageTable, MethodInfo> message)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_Destroyed)
                {
                    Send(message(Messages(mb.GetType())), mb);
                }
            }
        }
    }

    // Runs posted callbacks (async continuations) on the main thread during Engine.Frame; Send runs inline there.
    internal sealed class MainThreadContext : SynchronizationContext
    {
        private readonly int m_ThreadId = Environment.CurrentManagedThreadId;
        private readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> m_Queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state)
        {
            m_Queue.Enqueue((d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Environment.CurrentManagedThreadId == m_ThreadId)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            Exception error = null;
            m_Queue.Enqueue((s =>
            {
                try
                {
                    d(s);
                }
                catch (Exception e)
                {
                    error = e;
                }
                finally
                {
                    done.Set();
                }
            }, state));
            done.Wait();
            if (error is not null)
            {
                throw new TargetInvocationException(error);
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        internal void RunPosted()
        {
            for (int n = m_Queue.Count; n > 0 && m_Queue.TryDequeue(out var item); n--)
            {
                try
                {
                    item.callback(item.state);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}

namespace StandIn
{
    public static class Engine
    {
        public const float FrameStep = 1f / 60f;

        private static MainThreadContext s_Context;
        private static GameObject s_Hovered;

        public static Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();
        public static Dictionary<string, Object> Prefabs = new Dictionary<string, Object>();

        public static GameObject PointerTarget { get; set; }

        /// <summary>The texture the game last gave the cursor (Cursor.SetCursor): what the pointer looks like.</summary>
        public static Texture2D CursorTexture => Cursor.s_Texture;
        public static Vector3 MousePosition { get; set; }
        public static string ClipboardText { get; set; } = "";
        public static bool IsEditor { get; set; }

        public static bool QuitRequested
        {
            get { return Application.s_QuitRequested; }
        }

        public static void Reset(string dataDirectory)
        {
            // Leaving play mode: the game's OnApplicationQuit runs before its objects go.
            Application.Quit();
            EngineCore.Reset();
            Prefabs.Clear();
            Resources.ClearCache();
            Directory.CreateDirectory(dataDirectory);
            Application.s_DataPath = dataDirectory;
            Application.s_QuitRequested = false;
            PlayerPrefs.Load(dataDirectory);
            Time.Reset();
            Input.Reset();
            Cursor.Reset();
            Screen.Reset();
            PointerTarget = null;
            s_Hovered = null;
            MousePosition = Vector3.zero;
            ClipboardText = "";
            IsEditor = false;
            s_Context = new MainThreadContext();
            SynchronizationContext.SetSynchronizationContext(s_Context);
        }

        public static GameObject CreatePrefab(string name)
        {
            var go = new GameObject(name, true);
            go.AddTransform(typeof(Transform));
            return go;
        }

        // [RuntimeInitializeOnLoadMethod] methods in load-type order; AfterSceneLoad ones run after the next scene load.
        public static void RunInitializeOnLoadMethods(params Assembly[] assemblies)
        {
            RuntimeInitializeLoadType[] order =
            {
                RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
                RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad, RuntimeInitializeLoadType.AfterSceneLoad
            };
            var methods = assemblies
                .SelectMany(a => a.GetTypes()).Where(t => !t.ContainsGenericParameters)
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(m => (method: m, attribute: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(x => x.attribute is not null)
                .OrderBy(x => Array.IndexOf(order, x.attribute.loadType))
                .ToList();
            foreach ((MethodInfo method, RuntimeInitializeOnLoadMethodAttribute attribute) in methods)
            {
                if (attribute.loadType == RuntimeInitializeLoadType.AfterSceneLoad)
                {
                    EngineCore.AfterSceneLoadMethods.Add(method);
                }
                else
                {
                    EngineCore.Send(method, null);
                }
            }
        }

        public static void Frame()
        {
            if (EngineCore.InFrame)
            {
                throw new InvalidOperationException("Engine.Frame called from inside a frame");
            }
            EngineCore.InFrame = true;
            try
            {
                Time.Advance(FrameStep);
                Input.BeginFrame(Time.s_FrameCount, MousePosition);
                foreach (MonoBehaviour mb in EngineCore.Behaviours.ToArray())
                {
                    if (!mb.m_Destroyed && !mb.m_Started && mb.m_OnEnableCalled)
                    {
                        mb.m_Started = true;
                        if (EngineCore.Send(EngineCore.Messages(mb.GetType()).Start, mb) is System.Collections.IEnumerator routine)
                        {
                            mb.StartCoroutine(routine);
                        }
                    }
                }
                EngineCore.SendMouseMessages(ref s_Hovered);
                // Frames run no FixedUpdate, which Unity calls on its fixed timestep.
                RunMessage(t => t.Update);
                s_Context?.RunPosted();
                EngineCore.RunCoroutines(false);
                RunMessage(t => t.LateUpdate);
                EngineCore.RunCoroutines(true);
                EngineCore.FlushDestroyQueue();
            }
            finally
            {
                EngineCore.InFrame = false;
            }
            EngineCore.RunPendingSceneLoads();
        }

        private static void RunMessage(Func<MessageTable, MethodInfo> message)
        {
            foreach (MonoBehaviour mb in EngineCore.Behaviours.ToArray())
            {
                if (!mb.m_Destroyed && mb.m_Started && mb.m_OnEnableCalled)
                {
                    MethodInfo m = message(EngineCore.Messages(mb.GetType()));
                    if (m is not null)
                    {
                        EngineCore.Send(m, mb);
                    }
                }
            }
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Frame();
            }
        }

        private static int FramesFor(float seconds)
        {
            return Math.Max(1, (int)Math.Ceiling(seconds / FrameStep - 1e-4));
        }

        public static void RunSeconds(float seconds, bool realTime = false)
        {
            RunUntil(() => false, seconds, realTime);
        }

        // Frames until the condition holds (checked first, then after each frame); false on timeout.
        public static bool RunUntil(Func<bool> condition, float maxSeconds, bool realTime = false)
        {
            if (condition())
            {
                return true;
            }
            Stopwatch clock = Stopwatch.StartNew();
            int frames = FramesFor(maxSeconds);
            for (int i = 1; i <= frames; i++)
            {
                Frame();
                if (condition())
                {
                    return true;
                }
                if (realTime)
                {
                    int wait = (int)(i * FrameStep * 1000 - clock.ElapsedMilliseconds);
                    if (wait > 0)
                    {
                        Thread.Sleep(wait);
                    }
                }
            }
            return false;
        }

        public static void PressKey(KeyCode key)
        {
            Input.Schedule(Time.s_FrameCount + 1, (int)key, true);
            Input.Schedule(Time.s_FrameCount + 2, (int)key, false);
        }

        public static void HoldKey(KeyCode key, bool held)
        {
            Input.Schedule(Time.s_FrameCount + 1, (int)key, held);
        }

        public static void Click(GameObject target)
        {
            PointerTarget = target;
            Input.Schedule(Time.s_FrameCount + 1, Input.Mouse(0), true);
            Input.Schedule(Time.s_FrameCount + 2, Input.Mouse(0), false);
        }

        public static IEnumerable<GameObject> SceneObjects(bool includeInactive)
        {
            var result = new List<GameObject>();
            foreach (GameObject go in EngineCore.Objects)
            {
                if (go.transform.m_Parent is null)
                {
                    AddTree(go, includeInactive, result);
                }
            }
            return result;
        }

        private static void AddTree(GameObject go, bool includeInactive, List<GameObject> result)
        {
            if (go.m_Destroyed || (!includeInactive && !go.m_ActiveSelf))
            {
                return;
            }
            result.Add(go);
            foreach (Transform child in go.transform.m_Children)
            {
                AddTree(child.m_GameObject, includeInactive, result);
            }
        }
    }
}
