// The prefabs that the game instantiates, registered by the names that the data's references use.
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;

namespace Host
{
    public static class Prefabs
    {
        public static void Register(Options options)
        {
            GameObject networkManager = Build.Prefab("NetworkManager");
            Build.Add<NetworkManager>(networkManager);
            Build.Add<UnityTransport>(networkManager);
            Build.Add<LocalNetworkService>(networkManager, s => s.Set("_broadcastAddress", options.LanAddress).Set("_localAddressProbe", options.LanAddress));
            MatchPrefabs.Register();
        }
    }
}
