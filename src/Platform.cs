/*
 * Holds the user and networking components, which are set in the inspector, and shuts networking
 * down when the component is disabled.
 */
using Framework;
using UnityEngine;

public class Platform : SingletonBehaviour<Platform>, IPlatformBase
{
    [field: SerializeField]
    public PlatformUser UserData { get; private set; }

    [field: SerializeField]
    public PlatformNetworking Networking { get; private set; }

    void OnDisable()
    {
        Networking.ShutDownNetworking();
    }
}
