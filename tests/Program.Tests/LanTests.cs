// LAN sessions (LocalNetworkService over UDP on 127.0.0.1): this test process and a second start (Host.dll) driven on stdin.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using Host;
using StandIn;
using Unity.Netcode;
using Unity.Services.Multiplayer;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    /// <summary>A second start (the Host.dll next to the test assembly) on 127.0.0.1, driven on stdin; its output is kept.</summary>
    public sealed class StartProcess : IDisposable
    {
        readonly Process _process;
        readonly List<string> _lines = new List<string>();
        readonly string _dataDirectory = Path.Combine(Path.GetTempPath(), "pills-test-" + Guid.NewGuid().ToString("N"));

        public StartProcess(string name, params string[] arguments)
        {
            var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
            foreach (string argument in arguments.Concat(new[] { "--scene", SceneNames.TitleScene, "--data", _dataDirectory, "--name", name, "--lan-address", "127.0.0.1" }))
            {
                info.ArgumentList.Add(argument);
            }
            _process = Process.Start(info);
            _process.OutputDataReceived += (sender, e) =>
            {
                if (e.Data != null)
                {
                    lock (_lines) { _lines.Add(e.Data); }
                }
            };
            _process.BeginOutputReadLine();
        }

        public void Send(string command)
        {
            _process.StandardInput.WriteLine(command);
            _process.StandardInput.Flush();
        }

        /// <summary>Runs this process's frames (paced by the clock, so its own UDP is answered) until the start has
        /// printed a line that matches; returns it.</summary>
        public string WaitForLine(Func<string, bool> match, float seconds = 20f)
        {
            string found = null;
            Engine.RunUntil(() => (found = Lines.LastOrDefault(match)) != null, seconds, true);
            Assert.True(found != null, "the other start printed no such line:\n" + string.Join("\n", Lines.TakeLast(30)));
            return found;
        }

        public string[] Lines
        {
            get { lock (_lines) { return _lines.ToArray(); } }
        }

        public void Dispose()
        {
            try
            {
                Send("quit");
                if (!_process.WaitForExit(10000))
                {
                    _process.Kill(true);
                }
            }
            finally
            {
                _process.Dispose();
                if (Directory.Exists(_dataDirectory))
                {
                    Directory.Delete(_dataDirectory, true);
                }
            }
        }
    }

    public class LanTests : GameTest
    {
        void BootToTitle()
        {
            Boot(SceneNames.TitleScene, "Ann");
            RunUntil(() => GameSaveDataController.IsInitialised && NetworkGameState.LocalPlayerName == "Ann");
        }

        static ISession Session => NetworkGameState.SessionManager?.CurrentSession;

        static string Code(StartProcess other)
        {
            string line = other.WaitForLine(l => l.StartsWith("lan session ") && l.Contains("code="));
            return line.Substring(line.IndexOf("code=") + 5).Split(' ')[0];
        }

        [Fact]
        public void TheOtherStartDiscoversTheHostJoinsByCodeAndPropertyUpdatesCrossOver()
        {
            BootToTitle();
            Commands.Execute("lan host 4");
            Assert.True(Session.IsHost);
            using var other = new StartProcess("Bob");

            other.Send("lan query");
            other.WaitForLine(l => l == $"lan found Ann id={Session.Id} slots=3/4");
            other.Send($"lan join {Session.Code}");
            other.WaitForLine(l => l == "lan join: done");
            RunUntil(() => Session.PlayerCount == 2, 10f);
            Assert.Equal("Bob", Session.Players[1].GetProperty<string>(PlayerPropertyType.Name));

            other.Send("lan player Ready False");
            Assert.True(Engine.RunUntil(() => Session.Players[1].GetProperty<string>(PlayerPropertyType.Ready) == "False", 10f, true));

            Commands.Execute("lan session IsStarted True");
            other.Send("wait 1");
            other.Send("lan show");
            other.WaitForLine(l => l == "lan property IsStarted=True");
        }

        [Fact]
        public void LeavingALanSessionClearsItHereAndTheHostSeesTheLeave()
        {
            BootToTitle();
            using var other = new StartProcess("Bob");
            other.Send("lan host 4");
            string code = Code(other);
            other.Send("wait 3");

            Commands.Execute($"lan join {code}");
            Assert.Equal(2, Session.PlayerCount);
            Assert.True(NetworkManager.Singleton.IsClient);

            Commands.Execute("lan leave");
            Assert.False(NetworkGameState.SessionManager.IsInSession);
            Assert.False(NetworkManager.Singleton.IsListening);
            other.Send("wait 1");
            other.Send("lan show");
            other.WaitForLine(l => l.StartsWith("lan session Bob") && l.EndsWith("players=1/4"));
        }

        [Fact]
        public void TheHostsCancelEndsTheSessionOnTheOtherSide()
        {
            BootToTitle();
            using var other = new StartProcess("Bob");
            other.Send("lan host 4");
            string code = Code(other);
            other.Send("wait 3");
            Commands.Execute($"lan join {code}");
            Assert.True(NetworkGameState.SessionManager.IsInSession);
            LeftSessionReason? reason = null;
            NetworkGameState.SessionManager.OnLeftSession += r => reason = r;

            other.Send("lan close");
            Assert.True(Engine.RunUntil(() => reason != null, 10f, true));
            Assert.Equal(LeftSessionReason.SessionWasClosed, reason);
            Assert.False(NetworkGameState.SessionManager.IsInSession);
            Assert.False(NetworkManager.Singleton.IsListening);
        }

        [Fact]
        public void JoiningACodeNoHostAnswersFails()
        {
            BootToTitle();
            Commands.Execute("lan join NOSUCHCD");
            Assert.False(NetworkGameState.SessionManager.IsInSession);
            Assert.False(NetworkManager.Singleton.IsListening);
        }

        [Fact]
        public void EveryMessageTypeRoundTripsThroughTheWireFormat()
        {
            Engine.Reset(DataDirectory);
            LocalNetworkService service = new GameObject("Service").AddComponent<LocalNetworkService>();
            MethodInfo serialize = typeof(LocalNetworkService).GetMethod("SerializeMessage", BindingFlags.Instance | BindingFlags.NonPublic);
            MethodInfo deserialize = typeof(LocalNetworkService).GetMethod("DeserializeMessage", BindingFlags.Instance | BindingFlags.NonPublic);
            T RoundTrip<T>(T message) where T : Message
            {
                byte[] bytes = (byte[])serialize.Invoke(service, new object[] { message });
                T read = Assert.IsType<T>(deserialize.Invoke(service, new object[] { bytes }));
                Assert.Equal(message.Nonce, read.Nonce);
                return read;
            }

            var endPoint = new IPEndPoint(IPAddress.Loopback, 47771);
            var playerProperties = new Dictionary<string, PlayerProperty> { { "Name", new PlayerProperty("Ann", VisibilityPropertyOptions.Public) } };
            var hostSession = new LocalHostSession(new SessionOptions { Name = "Ann", MaxPlayers = 3, Password = "pw", PlayerProperties = playerProperties,
                SessionProperties = new Dictionary<string, SessionProperty> { { "IsStarted", new SessionProperty("False", VisibilityPropertyOptions.Member, PropertyIndex.String2) } } }, 7777, endPoint);
            LocalPlayer player = new LocalPlayer(playerProperties, new IPEndPoint(IPAddress.Loopback, 50000));

            LocalPlayer joined = RoundTrip(new LocalNetworkService.PlayerJoinedMessage { Nonce = 1, SessionID = "S", Player = player }).Player;
            Assert.Equal((player.Id, "Ann", player.GetEndPoint()), (joined.Id, joined.Properties["Name"].Value, joined.GetEndPoint()));
            Assert.Equal("S", RoundTrip(new LocalNetworkService.HostCancelledMessage { Nonce = 2, SessionID = "S" }).SessionID);
            LocalNetworkService.LeaveMessage leave = RoundTrip(new LocalNetworkService.LeaveMessage { Nonce = 3, SessionID = "S", PlayerID = "P" });
            Assert.Equal(("S", "P"), (leave.SessionID, leave.PlayerID));
            SessionProperty started = RoundTrip(new LocalNetworkService.UpdateSessionPropertiesMessage { Nonce = 4, SessionID = "S",
                SessionProperties = new Dictionary<string, SessionProperty>(hostSession.Properties) }).SessionProperties["IsStarted"];
            Assert.Equal(("False", VisibilityPropertyOptions.Member, PropertyIndex.String2), (started.Value, started.Visibility, started.Index));
            LocalNetworkService.UpdatePlayerPropertiesMessage update = RoundTrip(new LocalNetworkService.UpdatePlayerPropertiesMessage { Nonce = 5, SessionID = "S", PlayerID = "P",
                PlayerProperties = playerProperties });
            Assert.Equal(("S", "P", "Ann", VisibilityPropertyOptions.Public), (update.SessionID, update.PlayerID, update.PlayerProperties["Name"].Value, update.PlayerProperties["Name"].Visibility));
            Assert.Equal(player.Id, RoundTrip(new LocalNetworkService.JoinRequestMessage { Nonce = 6, Player = player }).Player.Id);
            LocalSession session = RoundTrip(new LocalNetworkService.JoinRequestResponseMessage { Nonce = 7, Approved = true, Session = new LocalSession(hostSession, "P") }).Session;
            Assert.Equal((hostSession.Id, hostSession.Code, "Ann", 3, (ushort)7777, false, hostSession.Players[0].Id), (session.Id, session.Code, session.Name, session.MaxPlayers, session.TransportPort, session.IsHost, session.Host));
            Assert.Null(RoundTrip(new LocalNetworkService.JoinRequestResponseMessage { Nonce = 8, Approved = false }).Session);
            Assert.Equal("CODE1234", RoundTrip(new LocalNetworkService.ClientDiscoveryBroadcastMessage { Nonce = 9, JoinCode = "CODE1234" }).JoinCode);
            LocalSessionInfo info = RoundTrip(new DiscoveryHostResponseMessage { Nonce = 10, SessionInfo = new LocalSessionInfo(hostSession) }).SessionInfo;
            Assert.Equal((hostSession.Id, "Ann", 2, 3, true), (info.Id, info.Name, info.AvailableSlots, info.MaxPlayers, info.HasPassword));
        }
    }
}
