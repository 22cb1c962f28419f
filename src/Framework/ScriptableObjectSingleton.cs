using UnityEngine;

namespace Framework
{
    /// <summary>
    /// An asset of which the game has one: loaded on first use from Resources by the type's name
    /// (e.g. "GameConfig") and cached until it is destroyed.
    /// </summary>
    public abstract class ScriptableObjectSingleton<T> : ScriptableObject where T : ScriptableObject
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = Resources.Load<T>(typeof(T).Name);
                }
                return _instance;
            }
        }
    }
}
