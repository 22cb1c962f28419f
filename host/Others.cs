// The start's `other` commands: another person's game on the same online service and platform, as a player of another
// profile in this process, making the service calls that the game itself makes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using StandIn;
using Steamworks;
using Unity.Netcode;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Multiplayer;
using Unity.Services.Relay;

namespace Host
{
    public static class Others
    {
        /// <summary>Each other player's session, by name.</summary>
        public static readonly Dictionary<string, ISession> Sessions = new Dictionary<string, ISession>();
        /// <summary>Each other player's platform lobby, by name.</summary>
        public static readonly Dictionary<string, CSteamID> PlatformLobbies = new Dictionary<string, CSteamID>();

        public static void Reset()
        {
            Sessions.Clear();
            PlatformLobbies.Clear();
        }

        /// <summary>"host NAME", "join NAME", "leave NAME" or "invite NAME".</summary>
        public static void Execute(string argument)
        {
            string[] words = argument.Split(' ', 2);
            string name = words.Length > 1 ? words[1].Trim() : "";
            try
            {
                Execute(words[0], name);
            }
            catch (Exception e)
            {
                Console.WriteLine($"other {argument}: {e.GetBaseException().Message}");
            }
        }

        static void Execute(string command, string name)
        {
            switch (command)
            {
                case "host":
                    Host(name);
                    break;
                case "join":
                    if (NetworkGameState.SessionManager?.CurrentSession is ISession current)
                    {
                        Sessions[name] = As(name, async () =>
                        {
                            ISession joined = await MultiplayerService.Instance.JoinSessionByCodeAsync(current.Code, new JoinSessionOptions { PlayerProperties = PlayerProperties(name) });
                            if (NetworkManager.Singleton.IsHost)
                            {
                                // The joining game publishes its Netcode client id, as SessionManager.AlwaysDoThisForSideEffectsOnSessionChanged does.
                                joined.CurrentPlayer.SetProperty(PlayerPropertyType.ClientId, (int)NetworkManager.Singleton.ConnectedClientsIds.Last());
                                await joined.SaveCurrentPlayerDataAsync();
                            }
                            return joined;
                        });
                    }
                    else
                    {
                        Console.WriteLine("no session to join");
                    }
                    break;
                case "leave":
                    if (Sessions.Remove(name, out ISession session))
                    {
                        As(name, async () =>
                        {
                            await (session.IsHost ? session.AsHost().DeleteAsync() : session.LeaveAsync());
                            return session;
                        });
                    }
                    else
                    {
                        Console.WriteLine($"{name} is in no session");
                    }
                    break;
                case "invite":
                    SteamStandIn.RaiseLobbyJoinRequest(PlatformLobbies[name]);
                    Engine.RunFrames(3);
                    break;
                default:
                    Console.WriteLine($"unknown other command: {command}");
                    break;
            }
        }

        /// <summary>
        /// A public session as the lobby's host button makes it (its Relay allocation's join code in the session properties),
        /// and a platform lobby holding its code.
        /// </summary>
        static void Host(string name)
        {
            Guid allocation = RelayService.Instance.CreateAllocationAsync(4).Result.AllocationId;
            Dictionary<string, SessionProperty> properties = new Dictionary<SessionPropertyType, object>
            {
                { SessionPropertyType.IsStarted, false }, { SessionPropertyType.JoinCode, RelayService.Instance.GetJoinCodeAsync(allocation).Result },
            }.Serialize();
            foreach (KeyValuePair<string, object> unlock in MatchSettings.CreateSessionPropertiesForUnlockData())
            {
                properties.Add(unlock.Key, new SessionProperty(unlock.Value.ToString()));
            }
            IHostSession session = As(name, () => MultiplayerService.Instance.CreateSessionAsync(new SessionOptions
            {
                MaxPlayers = 4, Name = name, SessionProperties = properties, PlayerProperties = PlayerProperties(name)
            }.WithRelayNetwork()));
            Sessions[name] = session;
            PlatformLobbies[name] = SteamStandIn.CreateLobbyAs(SteamStandIn.AddFriend(name), new Dictionary<string, string> { { PlatformNetworking.SESSIONCODEKEY, session.Code } });
            Console.WriteLine($"{name} hosts session {session.Code}, platform lobby {PlatformLobbies[name]}");
        }

        /// <summary>The player properties that the lobby's buttons give.</summary>
        static Dictionary<string, PlayerProperty> PlayerProperties(string name)
        {
            return new Dictionary<PlayerPropertyType, object>
            {
                { PlayerPropertyType.Name, name }, { PlayerPropertyType.ClientId, -1 }, { PlayerPropertyType.Ready, true },
                { PlayerPropertyType.WaitingInScene, false }, { PlayerPropertyType.UnitsSetupDone, false },
                { PlayerPropertyType.PlayerIndex, -1 }, { PlayerPropertyType.AliveAtEndOfMatch, false },
            }.Serialize();
        }

        /// <summary>
        /// The call made as name's anonymous player (its own profile), frames run until the service answers; then this
        /// start's own player is the signed-in one again.
        /// </summary>
        static T As<T>(string name, Func<Task<T>> call)
        {
            IAuthenticationService authentication = AuthenticationService.Instance;
            string ownProfile = authentication.Profile;
            bool ownSignedIn = authentication.IsSignedIn;
            UnityServices.InitializeAsync().Wait();
            authentication.SignOut();
            authentication.SwitchProfile(name);
            authentication.SignInAnonymouslyAsync().Wait();
            try
            {
                Task<T> task = call();
                Engine.RunUntil(() => task.IsCompleted, 5f);
                return task.Result;
            }
            finally
            {
                authentication.SignOut();
                authentication.SwitchProfile(ownProfile);
                if (ownSignedIn)
                {
                    authentication.SignInAnonymouslyAsync().Wait();
                }
            }
        }
    }
}
