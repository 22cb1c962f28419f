// Stand-in for the Unity engine (UnityEngine.Events): UnityAction and UnityEvent with runtime listeners and persistent (inspector) calls.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>
    /// Unity also has Object and Int modes; this stub lacks them.
    /// </summary>
    public enum PersistentListenerMode
    {
        EventDefined,
        Void,
        Float,
        String,
        Bool,
    }

    /// <summary>A call wired as in the inspector: a method by name on a target, with no argument, a fixed one, or the event's.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public PersistentListenerMode mode;
        public float floatArgument;
        public string stringArgument;
        public bool boolArgument;

        internal object Argument => mode switch
        {
            PersistentListenerMode.Float => floatArgument,
            PersistentListenerMode.String => stringArgument,
            PersistentListenerMode.Bool => boolArgument,
            _ => null,
        };

        internal void Invoke(object[] eventArgs)
        {
            if (target == null || string.IsNullOrEmpty(methodName))
            {
                return;
            }
            object[] args = mode == PersistentListenerMode.Void ? new object[0]
                : mode == PersistentListenerMode.EventDefined ? eventArgs
                : new[] { Argument };
            MethodInfo method = Find(target.GetType(), methodName, args);
            if (method == null)
            {
                Debug.LogError("UnityEvent: no method " + methodName + " with " + args.Length + " parameter(s) on " + target.GetType().FullName);
                return;
            }
            method.Invoke(target, args);
        }

        private static MethodInfo Find(Type type, string name, object[] args)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(flags | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name)
                    {
                        continue;
                    }
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length != args.Length)
                    {
                        continue;
                    }
                    bool fits = true;
                    for (int i = 0; i < ps.Length; i++)
                    {
                        fits &= args[i] == null ? !ps[i].ParameterType.IsValueType : ps[i].ParameterType.IsInstanceOfType(args[i]);
                    }
                    if (fits)
                    {
                        return m;
                    }
                }
            }
            return null;
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        /// <summary>
        /// Stand-in: wires a call as a scene's inspector would. With an argument the method takes that one
        /// (float, string or bool); without, it takes none, or the event's own arguments if it has
        /// parameters. Kept as serialized data, so Instantiate copies it and remaps the target.
        /// </summary>
        public void AddPersistentListener(Object target, string methodName, object argument = null)
        {
            var call = new PersistentCall { target = target, methodName = methodName };
            switch (argument)
            {
                case null:
                    call.mode = HasParameterlessMethod(target, methodName) ? PersistentListenerMode.Void : PersistentListenerMode.EventDefined;
                    break;
                case float f: call.mode = PersistentListenerMode.Float; call.floatArgument = f; break;
                case string s: call.mode = PersistentListenerMode.String; call.stringArgument = s; break;
                case bool b: call.mode = PersistentListenerMode.Bool; call.boolArgument = b; break;
                default: throw new ArgumentException("Unsupported persistent argument type " + argument.GetType());
            }
            m_PersistentCalls.Add(call);
        }

        private static bool HasParameterlessMethod(Object target, string methodName)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
            foreach (MethodInfo m in target.GetType().GetMethods(flags))
            {
                if (m.Name == methodName && m.GetParameters().Length == 0)
                {
                    return true;
                }
            }
            return false;
        }

        protected void InvokePersistent(object[] args)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                call.Invoke(args);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] private List<UnityAction> m_Calls = new List<UnityAction>();

        private List<UnityAction> Calls => m_Calls ??= new List<UnityAction>();

        /// <summary>
        /// No RemoveListener or RemoveAllListeners here, which Unity's UnityEvent has.
        /// </summary>
        public void AddListener(UnityAction call) { Calls.Add(call); }

        public void Invoke()
        {
            InvokePersistent(new object[0]);
            foreach (UnityAction call in Calls.ToArray())
            {
                call();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] private List<UnityAction<T0>> m_Calls = new List<UnityAction<T0>>();

        private List<UnityAction<T0>> Calls => m_Calls ??= new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { Calls.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Calls.Remove(call); }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (UnityAction<T0> call in Calls.ToArray())
            {
                call(arg0);
            }
        }
    }

    /// <summary>
    /// No AddListener or Invoke here; Unity's two- and three-argument events have both.
    /// </summary>
    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
    }
}
