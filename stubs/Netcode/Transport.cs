// Stand-in for Unity Transport (Unity.Netcode.Transports.UTP): UnityTransport keeps the connection and relay data that
// the game sets and opens no socket. RelayServerData (Unity.Networking.Transport.Relay) is in stubs/Services/Relay.cs.
using System;
using Unity.Networking.Transport.Relay;

namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : NetworkTransport
    {
        [Serializable]
        public struct ConnectionAddressData
        {
            public string Address;
            public ushort Port;
            public string ServerListenAddress;
        }

        public ConnectionAddressData ConnectionData = new ConnectionAddressData { Address = "127.0.0.1", Port = 7777, ServerListenAddress = string.Empty };

        public RelayServerData RelayServerData { get; private set; }

        public void SetConnectionData(string ipv4Address, ushort port, string listenAddress = null)
        {
            ConnectionData = new ConnectionAddressData
            {
                Address = ipv4Address,
                Port = port,
                ServerListenAddress = listenAddress ?? ConnectionData.ServerListenAddress
            };
        }

        public void SetRelayServerData(RelayServerData serverData)
        {
            RelayServerData = serverData;
        }
    }
}
