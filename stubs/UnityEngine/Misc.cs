// Stand-in for the Unity engine (UnityEngine and its small modules): gizmos, clipboard, system info, timeline, video, rigging,
// and the navigation and render-volume namespaces that src only imports.
using System;

namespace UnityEngine
{
    /// <summary>Editor drawing: nothing is drawn; colour and matrix are kept.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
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
    }
}

namespace UnityEngine.Playables
{
    public enum DirectorWrapMode
    {
        Hold = 0,
        None = 2,
    }

    /// <summary>A timeline player without a timeline: time advances only when set.</summary>
    public class PlayableDirector : Behaviour
    {
        [SerializeField] private DirectorWrapMode m_WrapMode = DirectorWrapMode.Hold;
        [SerializeField] private double m_Duration;

        public DirectorWrapMode extrapolationMode { get => m_WrapMode; set => m_WrapMode = value; }
        public double duration { get => m_Duration; set => m_Duration = value; }
        public double time { get; set; }
    }
}

namespace UnityEngine.Video
{
    /// <summary>A video player that plays nothing and is never prepared.</summary>
    public class VideoPlayer : Behaviour
    {
        public bool isPrepared { get; private set; }
    }
}

namespace UnityEngine.AI
{
    // Only makes the namespace exist for `using UnityEngine.AI;`.
    internal static class NamespacePlaceholder
    {
    }
}

namespace UnityEngine.Animations.Rigging
{
    public class TwoBoneIKConstraint : MonoBehaviour
    {
        [SerializeField] private float m_Weight = 1f;

        public float weight { get => m_Weight; set => m_Weight = Mathf.Clamp01(value); }
    }
}

namespace UnityEngine.Rendering
{
    // Only makes the namespace exist for `using UnityEngine.Rendering;`.
    internal static class NamespacePlaceholder
    {
    }
}

namespace UnityEngine.Rendering.Universal
{
    // Only makes the namespace exist for `using UnityEngine.Rendering.Universal;`.
    internal static class NamespacePlaceholder
    {
    }
}
