// What entering play mode does: a fresh engine and game statics, the platform user, the scenes and prefabs, the first scene.
using System;
using System.Reflection;
using System.Reflection.Emit;
using StandIn;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Start
    {
        public static Options Options { get; private set; }

        public static void Boot(Options options)
        {
            Options = options;
            Engine.Reset(options.DataDirectory);
            ReloadStatics(typeof(GameConfig).Assembly);
            Engine.IsEditor = options.Editor;
            if (options.Seed.HasValue)
            {
                UnityEngine.Random.InitState(options.Seed.Value);
            }
            OnlineServices.Reset();
            I2.Loc.LocalizationManager.Reset();
            Steamworks.SteamStandIn.Reset();
            Others.Reset();
            Steamworks.SteamStandIn.PersonaName = options.Name;
            Steamworks.SteamStandIn.Language = options.Language;
            Scenes.Register(options);
            Engine.RunInitializeOnLoadMethods(typeof(GameConfig).Assembly);
            EditorPlayMode.Enter(options);
            SceneManager.LoadScene(options.Scene);
        }

        /// <summary>Static fields back to their initial values, as Unity's domain reload on entering play mode.</summary>
        static void ReloadStatics(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes())
            {
                if (type.ContainsGenericParameters)
                {
                    continue;
                }
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsLiteral && !field.IsInitOnly)
                    {
                        field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                    }
                }
                if (type.TypeInitializer != null)
                {
                    // ConstructorInfo.Invoke does not run an already-run type initializer again on .NET; a direct call does.
                    var rerun = new DynamicMethod("cctor", null, Type.EmptyTypes, type.Module, true);
                    ILGenerator il = rerun.GetILGenerator();
                    il.Emit(OpCodes.Call, type.TypeInitializer);
                    il.Emit(OpCodes.Ret);
                    ((Action)rerun.CreateDelegate(typeof(Action)))();
                }
            }
        }
    }
}
