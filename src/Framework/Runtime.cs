using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Framework
{
    /// <summary>
    /// Frame callbacks for code that is not a component. UpdateCallback is raised from the Update of
    /// an object kept across scenes (DontDestroyOnLoad), made at the first subscription (again if it was destroyed).
    /// </summary>
    public static class Runtime
    {
        private static Action _updateCallback;
        private static RuntimeUpdater _updater;

        public static event Action UpdateCallback
        {
            add
            {
                _updateCallback += value;
                if (_updater == null)
                {
                    GameObject updaterObject = new GameObject("Framework.Runtime");
                    Object.DontDestroyOnLoad(updaterObject);
                    _updater = updaterObject.AddComponent<RuntimeUpdater>();
                }
            }
            remove
            {
                _updateCallback -= value;
            }
        }

        // Play mode starts without the previous session's subscribers (as with domain reload off).
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetOnPlayMode()
        {
            _updateCallback = null;
        }

        private sealed class RuntimeUpdater : MonoBehaviour
        {
            private void Update()
            {
                _updateCallback?.Invoke();
            }
        }
    }
}
