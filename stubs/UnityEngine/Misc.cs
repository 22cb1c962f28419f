// Stand-in for the Unity engine (UnityEngine and its small modules): gizmos, clipboard, system info, timeline, video, navigation, rigging, render volumes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Editor drawing: nothing is drawn; colour and matrix are kept.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
    }

    public class GUIUtility
    {
        /// <summary>The system clipboard: the engine driver's ClipboardText.</summary>
        public static string systemCopyBuffer
        {
            get => StandIn.Engine.ClipboardText ?? "";
            set => StandIn.Engine.ClipboardText = value;
        }
    }

    public static class SystemInfo
    {
        public static string deviceName => Environment.MachineName;
        public static string deviceUniqueIdentifier => Environment.MachineName;
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static int processorCount => Environment.ProcessorCount;
    }

    /// <summary>Only present for `using static UnityEngine.GraphicsBuffer`; nothing is allocated.</summary>
    public sealed class GraphicsBuffer : IDisposable
    {
        [Flags]
        public enum Target
        {
            Vertex = 1,
            Index = 2,
            Structured = 16,
        }

        public void Dispose() { }
    }
}

namespace UnityEngine.Playables
{
    public enum DirectorWrapMode
    {
        Hold = 0,
        Loop = 1,
        None = 2,
    }

    public enum PlayState
    {
        Paused,
        Playing,
    }

    /// <summary>A timeline player without a timeline: time advances only when set.</summary>
    public class PlayableDirector : Behaviour
    {
        [SerializeField] private DirectorWrapMode m_WrapMode = DirectorWrapMode.Hold;
        [SerializeField] private double m_Duration;

        public DirectorWrapMode extrapolationMode { get => m_WrapMode; set => m_WrapMode = value; }
        public double duration { get => m_Duration; set => m_Duration = value; }
        public double time { get; set; }
        public PlayState state { get; private set; }

        public void Play() { state = PlayState.Playing; }
        public void Pause() { state = PlayState.Paused; }
        public void Stop() { state = PlayState.Paused; time = 0; }
    }
}

namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
    }

    /// <summary>A video player that plays nothing; Prepare() makes it prepared at once.</summary>
    public class VideoPlayer : Behaviour
    {
        [SerializeField] private VideoClip m_Clip;
        [SerializeField] private bool m_IsLooping;

        public VideoClip clip { get => m_Clip; set => m_Clip = value; }
        public bool isLooping { get => m_IsLooping; set => m_IsLooping = value; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }

        public void Prepare() { isPrepared = true; }
        public void Play() { isPrepared = true; isPlaying = true; }
        public void Pause() { isPlaying = false; }
        public void Stop() { isPlaying = false; isPrepared = false; }
    }
}

namespace UnityEngine.AI
{
    /// <summary>Only imported by src; nothing navigates.</summary>
    public class NavMeshAgent : Behaviour
    {
    }
}

namespace UnityEngine.Animations.Rigging
{
    public interface IRigConstraint
    {
        float weight { get; set; }
    }

    public class TwoBoneIKConstraint : MonoBehaviour, IRigConstraint
    {
        [SerializeField] private float m_Weight = 1f;

        public float weight { get => m_Weight; set => m_Weight = Mathf.Clamp01(value); }
    }
}

namespace UnityEngine.Rendering
{
    public abstract class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = (T)components.Find(c => c is T);
            return component != null;
        }

        public T Add<T>() where T : VolumeComponent
        {
            T component = ScriptableObject.CreateInstance<T>();
            components.Add(component);
            return component;
        }
    }

    public class Volume : Behaviour
    {
        [SerializeField] private VolumeProfile m_Profile;
        [SerializeField] private float m_Weight = 1f;

        public VolumeProfile sharedProfile { get => m_Profile; set => m_Profile = value; }
        public VolumeProfile profile { get => m_Profile == null ? (m_Profile = ScriptableObject.CreateInstance<VolumeProfile>()) : m_Profile; set => m_Profile = value; }
        public float weight { get => m_Weight; set => m_Weight = value; }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed class Vignette : VolumeComponent
    {
        public float intensity;
        public Color color = Color.black;
    }
}
