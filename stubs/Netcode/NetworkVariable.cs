// Stand-in for Unity Netcode for GameObjects (Unity.Netcode): NetworkVariable, NetworkList, AnticipatedNetworkVariable
// and the serialization initializers. One process: a write changes the value here and raises the change event.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Netcode
{
    public enum NetworkVariableReadPermission
    {
        Everyone
    }

    public enum NetworkVariableWritePermission
    {
        Server,
        Owner
    }

    /// <summary>Not [Serializable]: Instantiate gives each clone a fresh variable from its field initializer.</summary>
    public abstract class NetworkVariableBase
    {
        public const NetworkVariableReadPermission DefaultReadPerm = NetworkVariableReadPermission.Everyone;
        public const NetworkVariableWritePermission DefaultWritePerm = NetworkVariableWritePermission.Server;

        private NetworkBehaviour _networkBehaviour;

        public string Name { get; internal set; }

        /// <summary>Gives the variable its behaviour, then calls OnInitialize (once per behaviour).</summary>
        public void Initialize(NetworkBehaviour networkBehaviour)
        {
            if (ReferenceEquals(_networkBehaviour, networkBehaviour))
            {
                return;
            }
            _networkBehaviour = networkBehaviour;
            OnInitialize();
        }

        public virtual void OnInitialize()
        {
        }

        public NetworkBehaviour GetBehaviour()
        {
            return _networkBehaviour;
        }
    }

    public class NetworkVariable<T> : NetworkVariableBase
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);

        /// <summary>Raised by a write that changes the value (compared with EqualityComparer&lt;T&gt;.Default).</summary>
        public OnValueChangedDelegate OnValueChanged;

        private T _internalValue;

        /// <summary>
        /// readPerm and writePerm are ignored, so any caller may write Value, unlike Netcode, which
        /// refuses a write from a side without write permission.
        /// </summary>
        public NetworkVariable(T value = default, NetworkVariableReadPermission readPerm = DefaultReadPerm, NetworkVariableWritePermission writePerm = DefaultWritePerm)
        {
            _internalValue = value;
        }

        public virtual T Value
        {
            get => _internalValue;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_internalValue, value))
                {
                    return;
                }
                T previousValue = _internalValue;
                _internalValue = value;
                OnValueChanged?.Invoke(previousValue, _internalValue);
            }
        }
    }

    public struct NetworkListEvent<T>
    {
        public enum EventType : byte
        {
            Add,
            Remove,
            Value,
            Clear
        }

        public EventType Type;
        public T Value;
        public T PreviousValue;
        public int Index;
    }

    /// <summary>A list that raises OnListChanged on each change.</summary>
    public class NetworkList<T> : NetworkVariableBase, IEnumerable<T> where T : IEquatable<T>
    {
        public delegate void OnListChangedDelegate(NetworkListEvent<T> changeEvent);

        public event OnListChangedDelegate OnListChanged;

        private readonly List<T> _list = new List<T>();

        public NetworkList()
            : this(null)
        {
        }

        /// <summary>
        /// The permissions are ignored here too, so any caller may change the list, unlike Netcode,
        /// which checks them on each change.
        /// </summary>
        public NetworkList(IEnumerable<T> values = default, NetworkVariableReadPermission readPerm = DefaultReadPerm, NetworkVariableWritePermission writePerm = DefaultWritePerm)
        {
            if (values != null)
            {
                _list.AddRange(values);
            }
        }

        public int Count => _list.Count;

        public T this[int index]
        {
            get => _list[index];
            set
            {
                T previousValue = _list[index];
                if (EqualityComparer<T>.Default.Equals(previousValue, value))
                {
                    return;
                }
                _list[index] = value;
                Raise(NetworkListEvent<T>.EventType.Value, value, index, previousValue);
            }
        }

        public void Add(T item)
        {
            _list.Add(item);
            Raise(NetworkListEvent<T>.EventType.Add, item, _list.Count - 1);
        }

        public bool Remove(T item)
        {
            int index = _list.IndexOf(item);
            if (index == -1)
            {
                return false;
            }
            _list.RemoveAt(index);
            Raise(NetworkListEvent<T>.EventType.Remove, item, index);
            return true;
        }

        public void Clear()
        {
            _list.Clear();
            Raise(NetworkListEvent<T>.EventType.Clear, default, 0);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        private void Raise(NetworkListEvent<T>.EventType type, T value, int index, T previousValue = default)
        {
            OnListChanged?.Invoke(new NetworkListEvent<T> { Type = type, Value = value, Index = index, PreviousValue = previousValue });
        }
    }

    /// <summary>Nothing anticipates or receives a value in one process: Value stays the default and the event is never raised.</summary>
    public class AnticipatedNetworkVariable<T> : NetworkVariableBase
    {
        public delegate void OnAuthoritativeValueChangedDelegate(AnticipatedNetworkVariable<T> variable, in T previousValue, in T newValue);

        public OnAuthoritativeValueChangedDelegate OnAuthoritativeValueChanged;

        private T _anticipatedValue;

        public T Value => _anticipatedValue;
    }

    /// <summary>Called by the game's generated __GEN helper; nothing needs recording in one process.</summary>
    public static class NetworkVariableSerializationTypedInitializers
    {
        public static void InitializeSerializer_UnmanagedByMemcpy<T>()
        {
        }

        public static void InitializeSerializer_UnmanagedINetworkSerializable<T>()
        {
        }

        public static void InitializeSerializer_FixedString<T>()
        {
        }

        public static void InitializeEqualityChecker_UnmanagedIEquatable<T>()
        {
        }

        public static void InitializeEqualityChecker_UnmanagedValueEquals<T>()
        {
        }
    }
}
