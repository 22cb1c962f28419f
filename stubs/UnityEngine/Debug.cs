// Stand-in for the Unity engine (UnityEngine): Debug, logging to standard output.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        private static void Write(string prefix, object message)
        {
            Console.Out.WriteLine(prefix + (message is null ? "Null" : message.ToString()));
        }

        public static void Log(object message)
        {
            Write("", message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write("", string.Format(format, args));
        }

        public static void LogWarning(object message)
        {
            Write("WARNING: ", message);
        }

        public static void LogError(object message)
        {
            Write("ERROR: ", message);
        }

        /// <summary>
        /// Ignores context, which Unity uses to ping the object.
        /// </summary>
        public static void LogError(object message, Object context)
        {
            Write("ERROR: ", message);
        }

        public static void LogException(Exception exception)
        {
            Write("ERROR: ", exception);
        }
    }
}
