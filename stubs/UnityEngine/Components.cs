// Stand-in for the Unity engine (UnityEngine): rigidbodies, colliders, collisions, particles and the animator (no simulation; values kept).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2,
    }

    /// <summary>No simulation: forces change the velocities, which stay until set, Sleep() or the start changes them.</summary>
    public class Rigidbody : Component
    {
        /// <summary>
        /// Fixed here, where Unity uses Time.fixedDeltaTime. For example, Force 10 on mass 2 adds
        /// 10 * 0.02 / 2 = 0.1 to the velocity.
        /// </summary>
        private const float FixedDeltaTime = 0.02f;

        [SerializeField] private float m_Mass = 1f;
        [SerializeField] private bool m_IsKinematic;
        [SerializeField] private bool m_UseGravity = true;
        private Vector3 m_Velocity;
        private Vector3 m_AngularVelocity;

        public float mass { get => m_Mass; set => m_Mass = Mathf.Max(1E-07f, value); }
        public bool isKinematic { get => m_IsKinematic; set => m_IsKinematic = value; }
        public bool useGravity { get => m_UseGravity; set => m_UseGravity = value; }
        public Vector3 linearVelocity { get => m_Velocity; set => m_Velocity = value; }
        public Vector3 angularVelocity { get => m_AngularVelocity; set => m_AngularVelocity = value; }

        public bool IsSleeping() => m_Velocity.sqrMagnitude < 1E-08f && m_AngularVelocity.sqrMagnitude < 1E-08f;
        public void Sleep() { m_Velocity = Vector3.zero; m_AngularVelocity = Vector3.zero; }

        private Vector3 Change(Vector3 amount, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: return amount * (FixedDeltaTime / m_Mass);
                case ForceMode.Acceleration: return amount * FixedDeltaTime;
                case ForceMode.Impulse: return amount / m_Mass;
                default: return amount;
            }
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (!m_IsKinematic)
            {
                m_Velocity += Change(force, mode);
            }
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (!m_IsKinematic)
            {
                m_AngularVelocity += Change(torque, mode);
            }
        }

        public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddTorque(new Vector3(x, y, z), mode);

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            // Distance is taken to the object's position; Unity measures to the nearest point of
            // its colliders.
            Vector3 pos = transform.position;
            float distance = Vector3.Distance(pos, explosionPosition);
            if (explosionRadius > 0f && distance > explosionRadius)
            {
                return;
            }
            float falloff = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
            Vector3 direction = pos - (explosionPosition - Vector3.up * upwardsModifier);
            direction = direction.sqrMagnitude > 0f ? direction.normalized : Vector3.up;
            AddForce(direction * (explosionForce * falloff), mode);
        }
    }

    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);

        // World-space axis-aligned bounds of a local box.
        protected Bounds WorldBounds(Vector3 localCenter, Vector3 localSize)
        {
            Vector3 scale = transform.lossyScale;
            Quaternion rot = transform.rotation;
            Vector3 ax = rot * new Vector3(localSize.x * scale.x, 0f, 0f);
            Vector3 ay = rot * new Vector3(0f, localSize.y * scale.y, 0f);
            Vector3 az = rot * new Vector3(0f, 0f, localSize.z * scale.z);
            Vector3 size = new Vector3(
                Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
                Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y),
                Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
            return new Bounds(transform.TransformPoint(localCenter), size);
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private Vector3 m_Size = Vector3.one;

        public override Bounds bounds => WorldBounds(m_Center, m_Size);
    }

    public struct ContactPoint
    {
        public Vector3 point { get; }
        public Vector3 normal { get; }
    }

    public class Collision
    {
        private readonly ContactPoint[] m_Contacts;

        public Collider collider { get; }
        public Vector3 relativeVelocity { get; }
        public Rigidbody rigidbody => collider == null ? null : collider.attachedRigidbody;
        public ContactPoint[] contacts => (ContactPoint[])m_Contacts.Clone();
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        /// <summary>
        /// isPlaying never turns false here; in Unity it does once a non-looping system has
        /// finished.
        /// </summary>
        public void Play() { isPlaying = true; }
    }

    /// <summary>
    /// Keeps parameter values; plays nothing. Stand-in extension: events attached with AddEvent run when the
    /// parameter or state of that name is triggered (SetBool to true, Play), after their delay (0 = the next frame).
    /// </summary>
    public class Animator : Behaviour
    {
        [Serializable]
        private class EventEntry
        {
            public string name;
            public float delay;
            public UnityEvent action = new UnityEvent();
        }

        private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        private readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
        [SerializeField] private List<EventEntry> m_Events = new List<EventEntry>();

        public string currentState { get; private set; }

        /// <summary>
        /// Any name is stored; Unity warns on a name the controller does not define and keeps
        /// nothing.
        /// </summary>
        public void SetFloat(string name, float value) { m_Floats[name] = value; }
        public float GetFloat(string name) => m_Floats.TryGetValue(name, out float v) ? v : 0f;
        public bool GetBool(string name) => m_Bools.TryGetValue(name, out bool v) && v;

        public void SetBool(string name, bool value)
        {
            bool was = GetBool(name);
            m_Bools[name] = value;
            if (value && !was)
            {
                Triggered(name);
            }
        }

        public void Play(string stateName)
        {
            Play(stateName, -1);
        }

        /// <summary>Without a time, a state that is already playing goes on (its events are not raised again).</summary>
        public void Play(string stateName, int layer, float normalizedTime = float.NegativeInfinity)
        {
            if (stateName == currentState && float.IsNegativeInfinity(normalizedTime))
            {
                return;
            }
            currentState = stateName;
            Triggered(stateName);
        }

        /// <summary>Stand-in: attaches an animation event (not copied by Instantiate).</summary>
        public void AddEvent(string name, Action action, float delay = 0f)
        {
            Entry(name, delay).action.AddListener(() => action());
        }

        /// <summary>Stand-in: attaches an animation event calling a method by name (copied and remapped by Instantiate).</summary>
        public void AddEvent(string name, Object target, string methodName, object argument = null, float delay = 0f)
        {
            Entry(name, delay).action.AddPersistentListener(target, methodName, argument);
        }

        private EventEntry Entry(string name, float delay)
        {
            EventEntry e = m_Events.Find(x => x.name == name && x.delay == delay);
            if (e == null)
            {
                e = new EventEntry { name = name, delay = delay };
                m_Events.Add(e);
            }
            return e;
        }

        private void Triggered(string name)
        {
            foreach (EventEntry e in m_Events)
            {
                if (e.name == name)
                {
                    AnimatorEventRunner.Schedule(this, e.action, e.delay);
                }
            }
        }
    }

    // Runs delayed animator events as coroutines on one hidden object kept across scenes.
    internal class AnimatorEventRunner : MonoBehaviour
    {
        private static AnimatorEventRunner s_Instance;

        internal static void Schedule(Animator animator, UnityEvent action, float delay)
        {
            if (s_Instance == null)
            {
                var go = new GameObject("[Stand-in animator events]");
                DontDestroyOnLoad(go);
                s_Instance = go.AddComponent<AnimatorEventRunner>();
            }
            s_Instance.StartCoroutine(Run(animator, action, delay));
        }

        private static IEnumerator Run(Animator animator, UnityEvent action, float delay)
        {
            yield return null;
            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }
            if (animator != null && animator.isActiveAndEnabled)
            {
                action.Invoke();
            }
        }
    }
}
