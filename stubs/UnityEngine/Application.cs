// Stand-in for the Unity engine (UnityEngine): Application (data folder, editor flag, quit, URLs).
using System;

namespace UnityEngine
{
    public static class Application
    {
        internal static string s_DataPath = "";
        internal static bool s_QuitRequested;

        public static event Action quitting;

        public static string persistentDataPath
        {
            get { return s_DataPath; }
        }

        public static bool isEditor
        {
            get { return StandIn.Engine.IsEditor; }
        }

        /// <summary>
        /// Always true; Unity gives false in the editor outside Play mode.
        /// </summary>
        public static bool isPlaying
        {
            get { return true; }
        }

        public static void Quit()
        {
            if (s_QuitRequested)
            {
                return;
            }
            s_QuitRequested = true;
            quitting?.Invoke();
            foreach (MonoBehaviour mb in EngineCore.Behaviours.ToArray())
            {
                if (!mb.m_Destroyed)
                {
                    EngineCore.Send(EngineCore.Messages(mb.GetType()).OnApplicationQuit, mb);
                }
            }
        }

        public static void OpenURL(string url)
        {
            Console.Out.WriteLine("OpenURL: " + url);
        }
    }
}
