// The multiplayer lobby (LobbyMenuUI in the title) on the online service's stand-in, and platform invites.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Host;
using StandIn;
using Steamworks;
using TMPro;
using Unity.Collections;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Multiplayer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Lobby tests on the title's multiplayer menu. The other players' sessions and platform
    /// lobbies are driven through the start's `other ...` commands.
    /// </summary>
    public class LobbyTests : GameTest
    {
        /// <summary>
        /// Assert.Equal compares these arrays in order, so the order must match the order in which
        /// ShownButtons yields the buttons.
        /// </summary>
        static readonly string[] NoSessionButtons = { "HostOptionsButton", "JoinWithCodeButton", "JoinOptionsButton", "QuitLobbyButton" };
        static readonly string[] HostButtons = { "StartMatchButton", "LeaveLobbyButton", "CopyCodeButton", "InviteButton" };

        /// <summary>
        /// Null both before the session manager exists and when there is no current session. The
        /// tests treat null as "not in a session".
        /// </summary>
        static ISession Session => NetworkGameState.SessionManager?.CurrentSession;

        /// <summary>
        /// Includes inactive objects, so the text can be read while its panel is hidden. First
        /// throws if no LobbyStatusText exists.
        /// </summary>
        static string StatusText => Object.FindObjectsByType<TextMeshProUGUI>(FindObjectsInactive.Include, FindObjectsSortMode.None).First(t => t.name == "LobbyStatusText").text;

        /// <summary>
        /// Only direct children of LobbyBaseButtons count, so panels opened elsewhere show up as an
        /// empty array.
        /// </summary>
        static string[] ShownButtons => Engine.SceneObjects(false).Where(o => o.transform.parent != null && o.transform.parent.name == "LobbyBaseButtons").Select(o => o.name).ToArray();

        static void Press(string name, string value = null)
        {
            // A null value sends a bare press. Sliders and toggles get their value as text, such
            // as "3" or "true".
            Commands.Execute(value == null ? $"press {name}" : $"press {name} {value}");
        }

        void BootToTitle()
        {
            Boot(SceneNames.TitleScene, "Ann");
            // Later asserts compare slot names with "Ann", so this waits until the save is loaded
            // and the name has reached NetworkGameState.
            RunUntil(() => GameSaveDataController.IsInitialised && NetworkGameState.LocalPlayerName == "Ann");
        }

        void OpenLobby()
        {
            Press("MultiplayerButton");
            // The lobby may open straight into a session after an invite, so either set of buttons
            // counts as open.
            RunUntil(() => ShownButtons.Contains("HostOptionsButton") || ShownButtons.Contains("LeaveLobbyButton"));
        }

        void Host(int players = 4)
        {
            OpenLobby();
            Press("HostOptionsButton");
            // The slider sets the session's MaxPlayers. Host(3) is checked against
            // Session.MaxPlayers == 3.
            Press("HostPlayerCountSlider", players.ToString());
            Press("HostButton");
            // A session alone is not enough. The host buttons must also be shown before any UI
            // assert reads them.
            RunUntil(() => Session != null && ShownButtons.Contains("StartMatchButton"));
        }

        /// <summary>The code on the clipboard, the lobby's join-with-code button, and the wait until this player is in.</summary>
        void JoinByTheClipboardsCode(string code)
        {
            Commands.Execute("clipboard " + code);
            Press("JoinWithCodeButton");
            RunUntil(() => Session != null && ShownButtons.Contains("LeaveLobbyButton"));
        }

        /// <summary>What the other side reads of value's bytes.</summary>
        static T RoundTrip<T>(T value) where T : INetworkSerializable, new()
        {
            var copy = new T();
            // Starts at 1024 bytes and may grow to 2 << 15 = 65536 bytes.
            using var writer = new FastBufferWriter(1024, Allocator.Temp, 2 << 15);
            writer.WriteNetworkSerializable(in value);
            // The reader works on the array taken from the writer, so the result holds only what
            // deserialisation rebuilt.
            using var reader = new FastBufferReader(new System.ArraySegment<byte>(writer.ToArray()), Allocator.Persistent);
            reader.ReadNetworkSerializableInPlace(ref copy);
            return copy;
        }

        /// <summary>The service answers on a later frame: run frames until it has.</summary>
        static void Answer(System.Threading.Tasks.Task task)
        {
            // Allows up to 5 seconds of frames. Wait then rethrows a faulted task, so a failed
            // service call fails the test.
            Assert.True(Engine.RunUntil(() => task.IsCompleted, 5f), "no answer");
            task.Wait();
        }

        /// <summary>Another player's game joins this one's session (the start's `other join`).</summary>
        static ISession OtherJoins(string name)
        {
            Commands.Execute("other join " + name);
            // Sessions is keyed by the name passed to the command.
            return Others.Sessions[name];
        }

        /// <summary>Another player's game hosts a session and a platform lobby (the start's `other host`).</summary>
        static IHostSession OtherHosts(string name)
        {
            Commands.Execute("other host " + name);
            return Others.Sessions[name].AsHost();
        }

        [Fact]
        public void TheMultiplayerButtonOpensTheLobbyOnlineAndSignedIn()
        {
            BootToTitle();
            OpenLobby();
            Assert.Equal(NetworkMode.Online, NetworkGameState.NetworkMode);
            Assert.True(NetworkGameState.SessionManager.IsInitialized);
            Assert.True(AuthenticationService.Instance.IsSignedIn);
            Assert.Equal(NoSessionButtons, ShownButtons);
        }

        [Fact]
        public void HostingShowsTheHostTheCodeAndTheHostsButtons()
        {
            BootToTitle();
            GameSaveDataController.GetMainData().TotalGamesWon = 99;
            Host(3);
            Assert.True(Session.IsHost);
            Assert.Equal(3, Session.MaxPlayers);
            // Six characters, each an uppercase letter or a digit.
            Assert.Matches("^[A-Z0-9]{6}$", Session.Code);
            // Session properties hold text, so the bool reads as "False".
            Assert.Equal("False", Session.Properties["IsStarted"].Value);
            UnlockData coin = UnlockData.AllUnlockDatas.First(u => u.name == "Coin");
            Assert.Equal(MatchSettings.EMatchSettingStatus.Deactivated, Session.GetUnlockStateProperty(coin));
            Assert.True(NetworkManager.Singleton.IsHost);
            Assert.Equal(HostButtons, ShownButtons);
            Assert.Equal("Ann", Commands.Find("PlayerSlot0Name").GetComponent<TextMeshProUGUI>().text);
            // With three players, slots 0 to 2 exist and slot 3 does not.
            Assert.Null(Engine.SceneObjects(false).FirstOrDefault(o => o.name == "PlayerSlot3"));
            // The status reaches "done" on a later frame, hence the wait rather than a plain
            // assert.
            RunUntil(() => StatusText == "Hosting lobby: done");
        }

        [Fact]
        public void CopyCodePutsTheSessionCodeOnTheClipboard()
        {
            BootToTitle();
            Host();
            Press("CopyCodeButton");
            Assert.Equal(Session.Code, Engine.ClipboardText);
            Assert.Equal("Code copied", StatusText);
        }

        [Fact]
        public void TheHostsPrivacyAndMatchSettingTogglesArePublishedAndMirrored()
        {
            BootToTitle();
            MainGameData save = GameSaveDataController.GetMainData();
            save.TotalGamesWon = 99;
            Host();
            ISession other = OtherJoins("Bob");

            Press("PrivacyToggle", "true");
            // The change is checked on the other player's session, not on the host's.
            Assert.True(other.IsPrivate);
            UnlockData coin = UnlockData.AllUnlockDatas.First(u => u.name == "Coin");
            Toggle coinToggle = Object.FindObjectsByType<LobbyUISettingsToggle>(FindObjectsInactive.Include, FindObjectsSortMode.None).First(t => t.LinkedUnlockData == coin).GetComponent<Toggle>();
            coinToggle.isOn = true;
            // Two frames let the toggle's change be published to the session.
            Engine.RunFrames(2);
            Assert.Equal(MatchSettings.EMatchSettingStatus.Activated, other.GetUnlockStateProperty(coin));
            Assert.Contains("Coin", save.UnlocksActiveInMultiplayerPlayerMatch);
            coinToggle.isOn = false;
            Engine.RunFrames(2);
            // This checks the wire form: the setting is stored under the unlock's GUID as number
            // text.
            Assert.Equal("2", other.Properties[coin.GUID].Value);
            Assert.DoesNotContain("Coin", save.UnlocksActiveInMultiplayerPlayerMatch);
        }

        [Fact]
        public void JoiningByTheClipboardsCodeEntersTheOtherPlayersSessionAndItsPlatformLobby()
        {
            BootToTitle();
            IHostSession bobs = OtherHosts("Bob");
            CSteamID platformLobby = Others.PlatformLobbies["Bob"];
            OpenLobby();

            // No code has been put on the clipboard yet, so the press is refused at once, before
            // any service call.
            Press("JoinWithCodeButton");
            Assert.Equal("Invalid lobby code", StatusText);
            // A well-formed code that no session has fails only after the service answers, and
            // leaves no session behind.
            Commands.Execute("clipboard ZZZZZZ");
            Press("JoinWithCodeButton");
            RunUntil(() => StatusText == "Joining lobby: failed");
            Assert.Null(Session);

            JoinByTheClipboardsCode(bobs.Code);
            Assert.Equal(bobs.Code, Session.Code);
            Assert.False(Session.IsHost);
            Assert.Equal(2, bobs.PlayerCount);
            // A non-empty allocation id shows that the transport was set up for the relay.
            Assert.NotEqual(System.Guid.Empty, NetworkManager.Singleton.GetComponent<UnityTransport>().RelayServerData.AllocationId);
            Assert.Equal(new[] { "LeaveLobbyButton" }, ShownButtons);
            Assert.Equal("Bob", Commands.Find("PlayerSlot0Name").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal("Ann", Commands.Find("PlayerSlot1Name").GetComponent<TextMeshProUGUI>().text);
            // Platform lobby membership arrives later than the session join.
            RunUntil(() => SteamStandIn.GetLobbyMembers(platformLobby).Contains(new CSteamID(SteamStandIn.SteamId)));
        }

        [Fact]
        public void TheJoinOptionsButtonOpensTheJoinPanel()
        {
            BootToTitle();
            OpenLobby();
            Press("JoinOptionsButton");
            Assert.NotNull(Commands.Find("JoinPlayerCountSlider"));
            // The join panel replaces all of the base buttons.
            Assert.Empty(ShownButtons);
            Assert.Null(Session);
            Press("JoinOptionsBackButton");
            Assert.Equal(NoSessionButtons, ShownButtons);
        }

        [Fact]
        public void QuickJoinFindsAnOpenSession()
        {
            BootToTitle();
            IHostSession bobs = OtherHosts("Bob");
            OpenLobby();
            Press("JoinOptionsButton");
            Press("JoinRandomButton");
            RunUntil(() => Session != null && ShownButtons.Contains("LeaveLobbyButton"));
            Assert.Equal(bobs.Code, Session.Code);
        }

        [Fact]
        public void QuickJoinTriesAgainWhenItsFirstQueryFails()
        {
            BootToTitle();
            IHostSession bobs = OtherHosts("Bob");
            OpenLobby();
            // Signing out makes the first quick-join query fail. Signing back in lets the retry
            // find Bob's session.
            AuthenticationService.Instance.SignOut();
            Press("JoinOptionsButton");
            Press("JoinRandomButton");
            // Frames for the failing attempt to happen before sign-in is restored.
            Engine.RunFrames(5);
            Answer(AuthenticationService.Instance.SignInAnonymouslyAsync());
            Assert.True(Engine.RunUntil(() => Session != null, 10f, true), "timed out");
            Assert.Equal(bobs.Code, Session.Code);
        }

        [Fact]
        public void TheHostKicksAPlayerWhoseSessionIsToldItWasRemoved()
        {
            BootToTitle();
            Host();
            ISession bobs = OtherJoins("Bob");
            bool removed = false;
            // Subscribed before the kick so the event cannot be missed.
            bobs.RemovedFromSession += () => removed = true;
            // Frames for Bob's slot and its kick button to appear before the press.
            Engine.RunFrames(2);
            Press("PlayerSlot1KickButton");
            Assert.True(removed);
            Assert.Equal(SessionState.Left, bobs.State);
            Assert.Equal(1, Session.PlayerCount);
            // Only the host's client id, 0, is left connected.
            Assert.Equal(new ulong[] { 0 }, NetworkManager.Singleton.ConnectedClientsIds);
        }

        [Fact]
        public void AKickedPlayerIsToldAndLeftWithoutASession()
        {
            BootToTitle();
            IHostSession bobs = OtherHosts("Bob");
            OpenLobby();
            JoinByTheClipboardsCode(bobs.Code);

            // Bob, as host, removes Ann's player from the session.
            Answer(bobs.RemovePlayerAsync(Session.CurrentPlayer.Id));
            RunUntil(() => StatusText == "You were removed from the lobby.");
            Assert.Null(Session);
            Assert.False(NetworkManager.Singleton.IsListening);
            RunUntil(() => ShownButtons.SequenceEqual(NoSessionButtons));
        }

        [Fact]
        public void AClientWhoseHostLeavesIsToldTheLobbyHasClosed()
        {
            BootToTitle();
            IHostSession bobs = OtherHosts("Bob");
            OpenLobby();
            JoinByTheClipboardsCode(bobs.Code);
            Commands.Execute("other leave Bob");
            RunUntil(() => StatusText == "The lobby has closed.");
            Assert.Null(Session);
            RunUntil(() => ShownButtons.SequenceEqual(NoSessionButtons));
        }

        [Fact]
        public void TheHostClosesTheLobby()
        {
            BootToTitle();
            Host();
            ISession bobs = OtherJoins("Bob");
            Press("LeaveLobbyButton");
            RunUntil(() => StatusText == "Closing lobby: done");
            // Closing the lobby deletes the session for everyone still in it. A client leaving
            // only moves itself to Left.
            Assert.Equal(SessionState.Deleted, bobs.State);
            Assert.False(NetworkManager.Singleton.IsListening);
            Assert.Null(Session);
            Assert.Equal(NoSessionButtons, ShownButtons);
        }

        [Fact]
        public void AClientLeavesTheLobbyThenQuitsMultiplayer()
        {
            BootToTitle();
            IHostSession carls = OtherHosts("Carl");
            OpenLobby();
            JoinByTheClipboardsCode(carls.Code);
            Press("LeaveLobbyButton");
            RunUntil(() => StatusText == "Leaving lobby: done");
            // Carl is alone again once Ann has left.
            Assert.Equal(1, carls.PlayerCount);
            Assert.Null(Session);
            Assert.False(NetworkManager.Singleton.IsListening);
            Assert.Equal(NoSessionButtons, ShownButtons);
            Press("QuitLobbyButton");
            Assert.Equal(NetworkMode.Offline, NetworkGameState.NetworkMode);
            RunUntil(() => Commands.Find("StartButton") != null);
        }

        [Fact]
        public void StartingNeedsTwoConnectedPlayersThenLocksSavesAndLoadsTheMatch()
        {
            BootToTitle();
            Host();
            Press("StartMatchButton");
            // With only the host connected, the refusal is shown at once.
            Assert.Equal("Not enough players to start.", StatusText);

            ISession bobs = OtherJoins("Bob");
            // Deleted first, so File.Exists below proves that starting the match wrote the save.
            File.Delete(SavePath);
            // The scene chosen for two players.
            string match = GameConfig.Instance.MainSceneToPlay(2).SceneName;
            Press("StartMatchButton");
            RunUntil(() => ActiveScene == match);
            Assert.True(Session.AsHost().IsLocked);
            Assert.True(bobs.GetProperty<bool>(SessionPropertyType.IsStarted));
            Assert.True(File.Exists(SavePath));
        }

        /// <summary>
        /// A first session ends in the multiplayer end scene and is then left. A client drop in the
        /// next session must print no line tagged [PHOTOSCENE].
        /// </summary>
        [Fact]
        public void APhotoSceneLeftWithItsSessionNoLongerAnswersTheNextSessionsClientDrops()
        {
            BootToTitle();
            Press("StartButton");
            Assert.True(Engine.RunUntil(() => ActiveScene == SceneNames.TicketMachineScene, 10f, true), "timed out");
            // Loaded through the network scene manager, as a networked match would load it.
            NetworkManager.Singleton.SceneManager.LoadScene(SceneNames.MpEndScene, UnityEngine.SceneManagement.LoadSceneMode.Single);
            RunUntil(() => Object.FindAnyObjectByType<EndMultiplayerEndSceneButton>() != null, 20f);
            Answer(NetworkGameState.SessionManager.LeaveSession());
            RunUntil(() => ActiveScene == SceneNames.TitleScene && TitleScene.HasInstance);

            Host();
            OtherJoins("Bob");
            string printed = Printed(() =>
            {
                // Bob joined last, so his client id is the last one.
                NetworkManager.Singleton.DisconnectClient(NetworkManager.Singleton.ConnectedClientsIds.Last());
                Engine.RunFrames(2);
            });
            Assert.DoesNotContain("[PHOTOSCENE]", printed);
        }

        [Fact]
        public void TheHostRemovesAPlayerWhoseClientDropsWhileAnotherIsStillConnecting()
        {
            BootToTitle();
            Host();
            OtherJoins("Bob");
            ISession carls = OtherJoins("Carl");
            // Carl joined after Bob, so Carl's client id is the last one.
            ulong carlsClient = NetworkManager.Singleton.ConnectedClientsIds.Last();

            NetworkManager.Singleton.DisconnectClient(carlsClient);
            Engine.RunFrames(2);
            // Only Carl is removed, and Ann and Bob keep their order.
            Assert.Equal(new[] { "Ann", "Bob" }, Session.Players.Select(p => p.GetProperty<string>(PlayerPropertyType.Name)));
            Assert.Equal(SessionState.Left, carls.State);
        }

        [Fact]
        public void APlatformLobbyInviteOpensTheLobbyAndJoinsTheInvitersSession()
        {
            BootToTitle();
            IHostSession bobs = OtherHosts("Bob");
            CSteamID platformLobby = Others.PlatformLobbies["Bob"];

            // The lobby is not opened first; the invite itself has to open it.
            Commands.Execute("other invite Bob");
            RunUntil(() => Session != null && ShownButtons.Contains("LeaveLobbyButton"));
            Assert.Equal(bobs.Code, Session.Code);
            Assert.Equal(2, bobs.PlayerCount);
            Assert.Equal(ERemoteInviteState.InviteJoinedSuccessfully, Platform.Instance.Networking.CurrentRemoteInviteState);
            Assert.Contains(new CSteamID(SteamStandIn.SteamId), SteamStandIn.GetLobbyMembers(platformLobby));
        }

        [Fact]
        public void AnInviteDuringASinglePlayerMatchLeavesItForTheTitleAndJoinsTheInviter()
        {
            // Boots straight into a single-player match rather than the title.
            Boot(SceneNames.MainScene);
            Assert.True(Engine.RunUntil(() => RoundManager.HasInstance && RoundManager.Instance.IsInitialised, 30f, true), "timed out");
            IHostSession bobs = OtherHosts("Bob");
            Commands.Execute("other invite Bob");
            Assert.True(Engine.RunUntil(() => Session != null && ShownButtons.Contains("LeaveLobbyButton"), 20f, true), "timed out");
            Assert.Equal(bobs.Code, Session.Code);
        }

        [Fact]
        public void ALaunchArgumentInviteIsPendingAndTheTitleOpensTheLobbyForIt()
        {
            // Bob's platform lobby is that start's first: its id is known before the start.
            using var start = new StartProcess("Ann", "+connect_lobby", "109775241000000001");
            start.Send("other host Bob");
            start.Send("wait 4");
            start.Send("show");
            // Ann in slot 1 under Bob in slot 0 means she joined his session as its second player.
            start.WaitForLine(l => l.Trim() == "PlayerSlot1Name: \"Ann\"");
            Assert.Contains("PlayerSlot0Name: \"Bob\"", start.Lines.Select(l => l.Trim()));
        }

        [Fact]
        public void TheHostsPlatformLobbyCarriesTheCodeRichPresenceAndAchievementsReachThePlatform()
        {
            BootToTitle();
            Host();
            // Frames for the host's platform lobby to exist before the invite dialog is opened.
            Engine.RunFrames(5);
            Press("InviteButton");
            CSteamID platformLobby = SteamStandIn.LastInviteDialogLobby;
            Assert.Equal(Session.Code, SteamMatchmaking.GetLobbyData(platformLobby, "SessionCode"));

            Platform.Instance.Networking.SetOnlinePresence(EOnlinePresence.InLobbyJoinable);
            // The connect key holds the lobby id as its decimal text.
            Assert.Equal(platformLobby.ToString(), SteamStandIn.GetRichPresence("connect"));
            Quest quest = ScriptableObject.CreateInstance<Quest>();
            quest.achievementSteamAPIName = "ACH_FIRST_WIN";
            Platform.Instance.UserData.SetAchievementQuestComplete(quest);
            // The achievement is stored on a later frame, within 3 seconds.
            Assert.True(Engine.RunUntil(() => SteamStandIn.StoredAchievements.Contains("ACH_FIRST_WIN"), 3f));
        }

        [Fact]
        public void SessionAndPlayerPropertiesKeepTheirTypesAndTheirWireForm()
        {
            // These checks only serialise values, so no scene is booted.
            Engine.Reset(DataDirectory);
            var endPoint = new IPEndPoint(IPAddress.Loopback, 47771);
            // The options carry typed dictionaries in serialised form, and GetProperty has to hand
            // back the original types.
            var session = new LocalHostSession(new SessionOptions
            {
                MaxPlayers = 2,
                SessionProperties = new Dictionary<SessionPropertyType, object> { { SessionPropertyType.IsStarted, true }, { SessionPropertyType.JoinCode, "AB12CD" } }.Serialize(),
                PlayerProperties = new Dictionary<PlayerPropertyType, object> { { PlayerPropertyType.ClientId, 3 }, { PlayerPropertyType.Name, "Ann" } }.Serialize(),
            }, 7777, endPoint);
            // A 64-bit value that must come back unchanged.
            session.SetProperty(SessionPropertyType.SteamLobbyOwnerID, 76561197960265729UL);
            Assert.True(session.GetProperty<bool>(SessionPropertyType.IsStarted));
            Assert.Equal("AB12CD", session.GetProperty<string>(SessionPropertyType.JoinCode));
            Assert.Equal(76561197960265729UL, session.GetProperty<ulong>(SessionPropertyType.SteamLobbyOwnerID));
            Assert.Equal(3, session.CurrentPlayer.GetProperty<int>(PlayerPropertyType.ClientId));

            // The reads run past the end of these bytes, and Netcode's safe reads then throw
            // OverflowException.
            byte[] corrupt;
            using (var writer = new FastBufferWriter(64, Allocator.Temp, 64))
            {
                writer.WriteValueSafe(0L);
                writer.WriteValueSafe("S");
                writer.WriteValueSafe(1000);
                corrupt = writer.ToArray();
            }
            var update = new LocalNetworkService.UpdateSessionPropertiesMessage();
            using (var reader = new FastBufferReader(new System.ArraySegment<byte>(corrupt), Allocator.Persistent))
            {
                Assert.Throws<System.OverflowException>(() => reader.ReadNetworkSerializableInPlace(ref update));
            }
        }

        [Fact]
        public void KeyedNetworkDictionariesRoundTripAsKeyAndValueArrays()
        {
            Engine.Reset(DataDirectory);
            var endPoint = new IPEndPoint(IPAddress.Loopback, 47771);
            LocalPlayer ann = new LocalPlayer(new Dictionary<string, PlayerProperty>(), endPoint);
            // A dictionary keyed by a player object, mapping to a session info.
            var infos = new Dictionary<LocalPlayer, LocalSessionInfo> { { ann, new LocalSessionInfo(new LocalHostSession(new SessionOptions { Name = "Ann", MaxPlayers = 2 }, 7777, endPoint)) } };
            DictionaryHolder copy = RoundTrip(new DictionaryHolder { Value = infos });
            KeyValuePair<LocalPlayer, LocalSessionInfo> pair = Assert.Single(copy.Value);
            // MaxPlayers 2 with the host seated comes back as 1 available slot.
            Assert.Equal((ann.Id, "Ann", 1), (pair.Key.Id, pair.Value.Name, pair.Value.AvailableSlots));
        }

        /// <summary>
        /// RoundTrip needs an INetworkSerializable with a parameterless constructor, so the
        /// dictionary is wrapped.
        /// </summary>
        class DictionaryHolder : INetworkSerializable
        {
            public Dictionary<LocalPlayer, LocalSessionInfo> Value;

            public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
            {
                serializer.SerializeValue(ref Value);
            }
        }
    }
}
