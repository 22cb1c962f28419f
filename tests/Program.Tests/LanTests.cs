// LAN sessions (LocalNetworkService over UDP on 127.0.0.1): the game's SessionManager in Offline mode here against a second
// LocalNetworkService (another machine's) in this process, and against a second start with the editor's auto quick join.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Host;
using StandIn;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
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
        /// <summary>
        /// Each start gets its own temp data directory, so two starts never share saves; Dispose
        /// deletes it.
        /// </summary>
        readonly string _dataDirectory = Path.Combine(Path.GetTempPath(), "pills-test-" + Guid.NewGuid().ToString("N"));

        public StartProcess(string name, params string[] arguments)
        {
            // Stdin is redirected so commands can be sent with Send, and stdout so printed lines
            // can be matched.
            var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
            // The caller's arguments come first, then the scene, data directory, name and loopback
            // LAN address every start here uses.
            foreach (string argument in arguments.Concat(new[] { "--scene", SceneNames.TitleScene, "--data", _dataDirectory, "--name", name, "--lan-address", "127.0.0.1" }))
            {
                info.ArgumentList.Add(argument);
            }
            _process = Process.Start(info);
            _process.OutputDataReceived += (sender, e) =>
            {
                // A null Data marks the end of the output stream, so it is not kept as a line.
                if (e.Data != null)
                {
                    // The handler runs on a thread-pool thread while the test reads Lines, so both
                    // sides lock the list.
                    lock (_lines) { _lines.Add(e.Data); }
                }
            };
            // Without this the OutputDataReceived handler is never raised.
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
            // The latest matching line is taken. Frames are paced by the clock so this process
            // keeps answering the other start's UDP while it waits.
            Engine.RunUntil(() => (found = Lines.LastOrDefault(match)) != null, seconds, true);
            // On failure the message carries the last 30 lines the other start printed.
            Assert.True(found != null, "the other start printed no such line:\n" + string.Join("\n", Lines.TakeLast(30)));
            return found;
        }

        public string[] Lines
        {
            // A copy is returned, so callers can enumerate it while the reader thread appends.
            get { lock (_lines) { return _lines.ToArray(); } }
        }

        public void Dispose()
        {
            try
            {
                Send("quit");
                // If the start has not quit within 10 s, it and its child processes are killed.
                if (!_process.WaitForExit(10000))
                {
                    _process.Kill(true);
                }
            }
            finally
            {
                _process.Dispose();
                // This runs in finally, so the data directory goes even when quitting or killing
                // throws.
                if (Directory.Exists(_dataDirectory))
                {
                    Directory.Delete(_dataDirectory, true);
                }
            }
        }
    }

    public class LanTests : GameTest
    {
        static ISession Session => NetworkGameState.SessionManager?.CurrentSession;

        /// <summary>The title settled, then Offline mode (the LAN service) as the auto quick join sets it up.</summary>
        void BootToTitleInOfflineMode()
        {
            Boot(SceneNames.TitleScene, "Ann");
            // Save data and the player name must be in place before the network mode changes.
            RunUntil(() => GameSaveDataController.IsInitialised && NetworkGameState.LocalPlayerName == "Ann");
            NetworkGameState.SetNetworkMode(NetworkMode.Offline);
            Assert.True(Await(NetworkGameState.SessionManager.Initialize()));
        }

        /// <summary>Another machine's LAN service (its own UDP socket), on 127.0.0.1 like every run here.</summary>
        static LocalNetworkService OtherMachine()
        {
            var other = new GameObject("OtherMachine");
            other.AddComponent<UnityTransport>();
            return other.AddComponent<LocalNetworkService>().Set("_broadcastAddress", "127.0.0.1").Set("_localAddressProbe", "127.0.0.1");
        }

        /// <summary>The other machine hosts "Bob" (or that name; 4 players, not started).</summary>
        static LocalHostSession HostOnOtherMachine(LocalNetworkService other, string name = "Bob")
        {
            // With MaxPlayers 4 and the host counted as a player, 3 slots stay free, as the
            // discovery test expects.
            return (LocalHostSession)Await(other.CreateSessionAsync(new SessionOptions
            {
                Name = name, MaxPlayers = 4,
                SessionProperties = new Dictionary<SessionPropertyType, object> { { SessionPropertyType.IsStarted, false } }.Serialize(),
                PlayerProperties = new Dictionary<PlayerPropertyType, object> { { PlayerPropertyType.Name, "Bob" } }.Serialize(),
            }));
        }

        /// <summary>The other machine hosts; this process joins it by its code.</summary>
        static LocalHostSession JoinOtherMachinesSession(LocalNetworkService other)
        {
            LocalHostSession host = HostOnOtherMachine(other);
            Assert.True(Await(NetworkGameState.SessionManager.JoinSession(host.Code, PlayerProperties())));
            return host;
        }

        static Dictionary<PlayerPropertyType, object> PlayerProperties()
        {
            return new Dictionary<PlayerPropertyType, object> { { PlayerPropertyType.Name, "Ann" }, { PlayerPropertyType.ClientId, -1 }, { PlayerPropertyType.Ready, true } };
        }

        /// <summary>Runs frames, paced by the clock (the other side answers over UDP), until the task ends.</summary>
        static T Await<T>(Task<T> task)
        {
            // A faulted task makes Result throw an AggregateException here.
            Assert.True(Engine.RunUntil(() => task.IsCompleted, 10f, true), "timed out");
            return task.Result;
        }

        static void RunUntilTrue(Func<bool> condition)
        {
            Assert.True(Engine.RunUntil(condition, 10f, true), "timed out");
        }

        [Fact]
        public void AnotherMachinesSessionIsDiscoveredAndJoinedByItsCode()
        {
            BootToTitleInOfflineMode();
            LocalHostSession host = HostOnOtherMachine(OtherMachine());

            Assert.True(Await(NetworkGameState.SessionManager.QueryAvailableSessions()));
            // Single also fails if the host's session is listed more than once.
            var found = (LocalSessionInfo)NetworkGameState.SessionManager.AvailableSessions.Single(s => s.Id == host.Id);
            Assert.Equal(("Bob", 3), (found.Name, found.AvailableSlots));

            Assert.True(Await(NetworkGameState.SessionManager.JoinSession(host.Code, PlayerProperties())));
            // Two players: the other machine's host plus this process.
            Assert.Equal((host.Code, false, 2), (Session.Code, Session.IsHost, Session.PlayerCount));
            Assert.Equal(2, host.PlayerCount);
            // The joiner follows the host at index 0.
            Assert.Equal("Ann", host.Players[1].GetProperty<string>(PlayerPropertyType.Name));
            Assert.True(NetworkManager.Singleton.IsClient);
        }

        [Fact]
        public void AJoinByCodeEntersThatCodesSessionAfterAnEarlierQueryAndNeedsNoOptions()
        {
            BootToTitleInOfflineMode();
            LocalHostSession bobs = HostOnOtherMachine(OtherMachine());
            Assert.True(Await(NetworkGameState.SessionManager.QueryAvailableSessions()));
            // Carl's session is created after the query, so a join by its code cannot rely on the
            // earlier results.
            LocalHostSession carls = HostOnOtherMachine(OtherMachine(), "Carl");

            Assert.True(Await(NetworkGameState.SessionManager.JoinSession(carls.Code, PlayerProperties())));
            Assert.Equal((carls.Code, 2), (Session.Code, carls.PlayerCount));

            // Bob's session still takes a joiner by code after this process went to Carl's.
            Assert.Equal(bobs.Code, Await(OtherMachine().JoinSessionByCodeAsync(bobs.Code)).Code);
            Assert.Equal(2, bobs.PlayerCount);
        }

        [Fact]
        public void WhenNetcodeCannotStartALanJoinOrHostFailsAndLeavesOrClosesItsSession()
        {
            BootToTitleInOfflineMode();
            LocalHostSession bobs = HostOnOtherMachine(OtherMachine());
            // Netcode is already running as a client, so the join and the host below cannot start
            // it.
            Assert.True(NetworkManager.Singleton.StartClient());

            Assert.False(Await(NetworkGameState.SessionManager.JoinSession(bobs.Code, PlayerProperties())));
            Assert.False(NetworkGameState.SessionManager.IsInSession);
            // The host hears over UDP that the failed joiner is gone again.
            RunUntilTrue(() => bobs.PlayerCount == 1);

            Assert.False(Await(NetworkGameState.SessionManager.HostSession("Ann", 4, false, null, new Dictionary<SessionPropertyType, object>(), PlayerProperties())));
            Assert.False(NetworkGameState.SessionManager.IsInSession);
            QuerySessionsResults found = Await(OtherMachine().QuerySessionsAsync(new QuerySessionsOptions()));
            // Only Bob is listed: the failed host session was closed, not left advertised.
            Assert.Equal(new[] { "Bob" }, found.Sessions.Select(s => s.Name));
        }

        [Fact]
        public void PlayerAndSessionPropertyUpdatesReachTheOtherSide()
        {
            BootToTitleInOfflineMode();
            LocalNetworkService other = OtherMachine();
            LocalHostSession host = JoinOtherMachinesSession(other);

            NetworkGameState.SessionManager.LocalPlayer.SetAndPublishProperty(PlayerPropertyType.Ready, false, NetworkGameState.SessionManager);
            RunUntilTrue(() => host.Players[1].GetProperty<bool>(PlayerPropertyType.Ready) == false);

            host.SetProperty(SessionPropertyType.IsStarted, true);
            // The host's change is published by saving the session properties; the joiner waits
            // for it to arrive.
            other.SaveCurrentSessionProperties();
            RunUntilTrue(() => Session.GetProperty<bool>(SessionPropertyType.IsStarted));
        }

        [Fact]
        public void LeavingALanSessionClearsItHereAndTheHostSeesTheLeave()
        {
            BootToTitleInOfflineMode();
            LocalHostSession host = JoinOtherMachinesSession(OtherMachine());
            LeftSessionReason? reason = null;
            // Subscribed after the join, so only the leave's reason is caught.
            NetworkGameState.SessionManager.OnLeftSession += r => reason = r;

            Assert.True(Await(NetworkGameState.SessionManager.LeaveSession()));
            Assert.Equal(LeftSessionReason.PlayerChoseToLeave, reason);
            Assert.False(NetworkGameState.SessionManager.IsInSession);
            Assert.False(NetworkManager.Singleton.IsListening);
            // The host learns of the leave over UDP, so frames run until it does.
            RunUntilTrue(() => host.PlayerCount == 1);
        }

        [Fact]
        public void TheHostsCancelEndsTheSessionOnTheOtherSide()
        {
            BootToTitleInOfflineMode();
            LocalNetworkService other = OtherMachine();
            JoinOtherMachinesSession(other);
            LeftSessionReason? reason = null;
            NetworkGameState.SessionManager.OnLeftSession += r => reason = r;

            other.CancelCurrentSession();
            // The cancel reaches this side over UDP, so frames run until the event fires.
            RunUntilTrue(() => reason != null);
            Assert.Equal(LeftSessionReason.SessionWasClosed, reason);
            Assert.False(NetworkGameState.SessionManager.IsInSession);
            Assert.False(NetworkManager.Singleton.IsListening);
        }

        [Fact]
        public void JoiningACodeNoHostAnswersFails()
        {
            BootToTitleInOfflineMode();
            Task<bool> join = NetworkGameState.SessionManager.JoinSession("NOSUCHCD", PlayerProperties());
            // Await is not used because the task faults and its Result would throw.
            Assert.True(Engine.RunUntil(() => join.IsCompleted, 10f, true));
            // The task's Exception is an AggregateException; the inner one is what the join threw.
            Assert.IsType<LocalNetworkService.SessionNotFoundException>(join.Exception.InnerException);
            Assert.False(NetworkGameState.SessionManager.IsInSession);
            Assert.False(NetworkManager.Singleton.IsListening);
        }

        /// <summary>
        /// The editor's auto quick join (LocalPublic) across two starts: the main player's start hosts and starts the match; the
        /// virtual player here finds that session and joins it already started; the host's pause menu (Main Menu) closes it.
        /// </summary>
        [Fact]
        public void AVirtualPlayersAutoQuickJoinJoinsTheMainPlayersStartedSessionUntilTheHostClosesIt()
        {
            using var main = new StartProcess("Bob", "--auto-quick-join", "LocalPublic");
            main.Send("wait 8");
            main.WaitForLine(l => l.StartsWith("[Session] Session Connected: Auto Quick Join Game: Bob"));

            // This process is virtual player 2 in editor mode, which gives its player the name
            // checked below.
            Start.Boot(new Options { Scene = SceneNames.TitleScene, DataDirectory = DataDirectory, Name = "Ann", Editor = true, Seed = 1,
                AutoQuickJoin = AutoQuickJoinMode.LocalPublic, VirtualPlayer = 2 });
            main.Send("wait 8");
            // Session stays null until the auto quick join has found and joined the main start's
            // session.
            RunUntilTrue(() => Session != null);
            Assert.Equal(("Auto Quick Join Game: Bob", false, 2), (Session.Name, Session.IsHost, Session.PlayerCount));
            Assert.True(Session.GetProperty<bool>(SessionPropertyType.IsStarted));
            Assert.Equal("Ann VirtualPlayer 2", NetworkGameState.SessionManager.LocalPlayer.GetProperty<string>(PlayerPropertyType.Name));
            LeftSessionReason? reason = null;
            NetworkGameState.SessionManager.OnLeftSession += r => reason = r;

            // Escape opens the host's pause menu; its Main Menu button closes the session.
            main.Send("key Escape");
            main.Send("press MainMenuButton");
            main.Send("wait 3");
            // Allows 20 s because the close goes through the other start's menu and then over UDP.
            Assert.True(Engine.RunUntil(() => reason != null, 20f, true), "timed out");
            Assert.Equal(LeftSessionReason.SessionWasClosed, reason);
            Assert.False(NetworkManager.Singleton.IsListening);
        }
    }
}
