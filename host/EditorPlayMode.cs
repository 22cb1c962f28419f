// What the editor's play-mode tooling does on entering play mode: the virtual player's number (Multiplayer Play Mode) and,
// with the Testing preference AutoQuickJoin on, the game's own NetworkGameState.AutoQuickJoin once the game can take it.
using System.Collections;
using System.Reflection;
using UnityEngine;

namespace Host
{
    public class EditorPlayMode : MonoBehaviour
    {
        /// <summary>After the game's BeforeSceneLoad initialisers (NetworkGameState.Initialize sets the number to 0).</summary>
        public static void Enter(Options options)
        {
            EditorPreferences.AutoQuickJoin = options.AutoQuickJoin;
            typeof(NetworkGameState).GetField("_virtualPlayerNumber", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, options.VirtualPlayer);
            if (options.AutoQuickJoin != AutoQuickJoinMode.Off)
            {
                DontDestroyOnLoad(new GameObject("EditorPlayMode").AddComponent<EditorPlayMode>().gameObject);
            }
        }

        /// <summary>AutoQuickJoin reads the save (unlock properties) and the player's name: it runs once both are there.</summary>
        private IEnumerator Start()
        {
            while (!GameSaveDataController.IsInitialised || !Platform.HasInstance || !Platform.Instance.UserData.Initialised)
            {
                yield return null;
            }
            // GameSettings names the local player in the frame that the platform user is ready.
            yield return null;
            AutoQuickJoinMode mode = EditorPreferences.AutoQuickJoin;
            bool isOnline = mode == AutoQuickJoinMode.OnlinePublic || mode == AutoQuickJoinMode.OnlinePrivate;
            bool isPrivate = mode == AutoQuickJoinMode.OnlinePrivate || mode == AutoQuickJoinMode.LocalPrivate;
            bool canHost = NetworkGameState.IsVirtualPlayer == (EditorPreferences.AutoQuickJoinHost == AutoQuickJoinHost.VirtualPlayer);
            Debug.Log($"[Editor] Auto quick join {mode} as virtual player {NetworkGameState.VirtualPlayerNumber}" + (canHost ? " (may host)" : ""));
            typeof(NetworkGameState).GetMethod("AutoQuickJoin", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { isOnline, isPrivate, canHost });
        }
    }
}
