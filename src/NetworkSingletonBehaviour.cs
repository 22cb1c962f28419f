using Unity.Netcode;
using UnityEngine;

/// <summary>
/// One registered instance per closed type T. A later duplicate destroys its whole GameObject in
/// Awake, not just this component.
/// </summary>
public class NetworkSingletonBehaviour<T> : NetworkBehaviour where T : NetworkBehaviour
{
    protected static T _instance;
    public static T Instance => _instance;
    public static bool HasInstance => _instance != null;

    // Use this if you're not sure if the instance exists yet but want to try to access it
    // like in OnEnable or OnDisable
    public static T FindInstance()
    {
        if (_instance == null)
        {
            // Caches the first object found. Still returns null when none exists.
            _instance = FindAnyObjectByType<T>();
        }
        return _instance;
    }

    protected virtual void Awake()
    {
        if (_instance == null)
        {
            _instance = this as T;
        }
        else if (_instance != this)
        {
            Destroy(gameObject);
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        // Clears only when this is the registered instance, so a destroyed duplicate leaves the
        // reference intact.
        if (_instance == this as T)
        {
            _instance = null;
        }
    }
}
