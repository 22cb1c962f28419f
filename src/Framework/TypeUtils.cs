using System;
using System.Linq;
using System.Reflection;

namespace Framework
{
    public static class TypeUtils
    {
        /// <summary>
        /// Calls the first constructor of T (public or not) whose parameters take the arguments by
        /// type; a null argument fits any reference or nullable parameter.
        /// </summary>
        public static T CreateInstance<T>(params object[] arguments)
        {
            foreach (ConstructorInfo constructor in typeof(T).GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                ParameterInfo[] parameters = constructor.GetParameters();
                if (parameters.Length == arguments.Length && parameters.Select((p, i) => Fits(p.ParameterType, arguments[i])).All(fits => fits))
                {
                    return (T)constructor.Invoke(arguments);
                }
            }
            throw new MissingMethodException($"{typeof(T).FullName} has no constructor for these {arguments.Length} arguments.");
        }

        private static bool Fits(Type parameterType, object argument)
        {
            return argument == null ? !parameterType.IsValueType || Nullable.GetUnderlyingType(parameterType) != null : parameterType.IsInstanceOfType(argument);
        }
    }
}
