// Stand-in for Steamworks.NET (Steamworks): Callback<T>, CallResult<T> and the queue that SteamAPI.RunCallbacks delivers.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public sealed class Callback<T> where T : struct
    {
        public delegate void DispatchDelegate(T param);

        readonly DispatchDelegate _handler;

        Callback(DispatchDelegate handler)
        {
            _handler = handler;
        }

        /// <summary>Registers a handler for every T callback that RunCallbacks delivers from now on.</summary>
        public static Callback<T> Create(DispatchDelegate func)
        {
            Callback<T> callback = new Callback<T>(func);
            CallbackQueue.Register(typeof(T), callback);
            return callback;
        }

        internal static void Dispatch(T data)
        {
            foreach (object registered in CallbackQueue.Registered(typeof(T)))
            {
                try
                {
                    ((Callback<T>)registered)._handler?.Invoke(data);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
        }
    }

    public sealed class CallResult<T> where T : struct
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        readonly APIDispatchDelegate _handler;
        SteamAPICall_t _call;

        CallResult(APIDispatchDelegate handler)
        {
            _handler = handler;
        }

        public static CallResult<T> Create(APIDispatchDelegate func)
        {
            CallResult<T> result = new CallResult<T>(func);
            CallbackQueue.RegisterCallResult(typeof(T), result);
            return result;
        }

        /// <summary>Waits for that call's result (replacing a call still waiting); RunCallbacks hands it to the handler.</summary>
        public void Set(SteamAPICall_t hAPICall)
        {
            _call = hAPICall;
        }

        internal static void Dispatch(SteamAPICall_t call, T data)
        {
            foreach (object registered in CallbackQueue.RegisteredCallResults(typeof(T)))
            {
                CallResult<T> result = (CallResult<T>)registered;
                if (call.m_SteamAPICall != 0 && result._call.m_SteamAPICall == call.m_SteamAPICall)
                {
                    result._call = default;
                    result._handler?.Invoke(data, false);
                }
            }
        }
    }

    internal static class CallbackQueue
    {
        static readonly List<Action> s_pending = new List<Action>();
        static readonly Dictionary<Type, List<object>> s_callbacks = new Dictionary<Type, List<object>>();
        static readonly Dictionary<Type, List<object>> s_callResults = new Dictionary<Type, List<object>>();
        static ulong s_lastCall;

        public static void Register(Type type, object callback)
        {
            Get(s_callbacks, type).Add(callback);
        }

        public static void RegisterCallResult(Type type, object result)
        {
            Get(s_callResults, type).Add(result);
        }

        public static List<object> Registered(Type type)
        {
            return new List<object>(Get(s_callbacks, type));
        }

        public static List<object> RegisteredCallResults(Type type)
        {
            return new List<object>(Get(s_callResults, type));
        }

        public static SteamAPICall_t NewCall()
        {
            s_lastCall++;
            return new SteamAPICall_t(s_lastCall);
        }

        public static void QueueCallback<T>(T data) where T : struct
        {
            s_pending.Add(() => Callback<T>.Dispatch(data));
        }

        public static void QueueCallResult<T>(SteamAPICall_t call, Func<T> result) where T : struct
        {
            // The result is worked out when it is delivered, as the platform answers later.
            s_pending.Add(() => CallResult<T>.Dispatch(call, result()));
        }

        /// <summary>Delivers what was queued before this call; what handlers queue waits for the next RunCallbacks.</summary>
        public static void Run()
        {
            List<Action> due = new List<Action>(s_pending);
            s_pending.Clear();
            foreach (Action action in due)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
        }

        public static void Reset()
        {
            s_pending.Clear();
            s_callbacks.Clear();
            s_callResults.Clear();
            s_lastCall = 0;
        }

        static List<object> Get(Dictionary<Type, List<object>> table, Type type)
        {
            if (!table.TryGetValue(type, out List<object> list))
            {
                list = new List<object>();
                table[type] = list;
            }
            return list;
        }
    }
}
