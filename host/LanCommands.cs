// The start's `lan` commands: LAN sessions (LocalNetworkService) driven through the game's SessionManager in Offline mode,
// as the editor's auto quick join does; the lobby menu itself always runs in Online mode.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using StandIn;
using Unity.Netcode;
using Unity.Services.Multiplayer;

namespace Host
{
    public static class LanCommands
    {
        public const float TaskSeconds = 10f;

        /// <summary>host [MAX] | query | join CODE | player KEY VALUE | session KEY VALUE | leave | close | show.</summary>
        public static void Execute(string argument)
        {
            string[] words = argument.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string command = words.Length > 0 ? words[0] : "show";
            switch (command)
            {
                case "host":
                    Report(command, Run(() => Manager().HostSession(NetworkGameState.LocalPlayerName, words.Length > 1 ? int.Parse(words[1]) : 4, false, null,
                        new Dictionary<SessionPropertyType, object> { { SessionPropertyType.IsStarted, false } }, PlayerProperties(),
                        MatchSettings.CreateSessionPropertiesForUnlockData())));
                    break;
                case "query":
                    Report(command, Run(() => Manager().QueryAvailableSessions()));
                    foreach (ISessionInfo info in NetworkGameState.SessionManager.AvailableSessions ?? new ISessionInfo[0])
                    {
                        Console.WriteLine($"lan found {info.Name} id={info.Id} slots={info.AvailableSlots}/{info.MaxPlayers}");
                    }
                    break;
                case "join":
                    Report(command, Run(() => JoinByCode(words[1])));
                    break;
                case "player":
                    NetworkGameState.SessionManager.LocalPlayer.SetAndPublishProperty(Enum.Parse<PlayerPropertyType>(words[1]), words[2], NetworkGameState.SessionManager);
                    break;
                case "session":
                    NetworkGameState.SessionManager.CurrentSession.AsHost().SetAndPublishProperty(Enum.Parse<SessionPropertyType>(words[1]), words[2]);
                    break;
                case "leave":
                    Report(command, Run(() => NetworkGameState.SessionManager.LeaveSession()));
                    break;
                case "close":
                    Report(command, Run(() => NetworkGameState.SessionManager.CloseSession()));
                    break;
                case "show":
                    break;
                default:
                    Console.WriteLine($"unknown lan command: {command}");
                    return;
            }
            Show();
        }

        /// <summary>The session as this process holds it: one line for the session, one per player, one per session property.</summary>
        public static void Show()
        {
            ISession session = NetworkGameState.SessionManager?.CurrentSession;
            if (session == null)
            {
                Console.WriteLine($"lan session none (netcode listening={NetworkManager.Singleton != null && NetworkManager.Singleton.IsListening})");
                return;
            }
            Console.WriteLine($"lan session {session.Name} code={session.Code} host={session.IsHost} players={session.PlayerCount}/{session.MaxPlayers}");
            foreach (IReadOnlyPlayer player in session.Players)
            {
                Console.WriteLine("lan player " + string.Join(" ", player.Properties.Select(p => p.Key + "=" + p.Value.Value)));
            }
            foreach (KeyValuePair<string, SessionProperty> property in session.Properties.Where(p => Enum.TryParse(p.Key, out SessionPropertyType _)))
            {
                Console.WriteLine($"lan property {property.Key}={property.Value.Value}");
            }
        }

        /// <summary>Offline mode (the LAN service) and an initialised session manager, set up on first use.</summary>
        static SessionManager Manager()
        {
            // After the title has settled (platform user, player name, save), so that its start does not take this session for a lobby's.
            Engine.RunUntil(() => GameSaveDataController.IsInitialised, TaskSeconds);
            if (NetworkGameState.SessionManager == null || NetworkGameState.SessionManager.NetworkMode != NetworkMode.Offline)
            {
                NetworkGameState.SetNetworkMode(NetworkMode.Offline);
            }
            if (!NetworkGameState.SessionManager.IsInitialized)
            {
                Run(() => NetworkGameState.SessionManager.Initialize());
            }
            return NetworkGameState.SessionManager;
        }

        /// <summary>An unknown code ends in SessionNotFoundException, which JoinSession lets through.</summary>
        static async Task<bool> JoinByCode(string code)
        {
            try
            {
                return await Manager().JoinSession(code, PlayerProperties());
            }
            catch (LocalNetworkService.SessionNotFoundException e)
            {
                Console.WriteLine("lan " + e.Message);
                return false;
            }
        }

        /// <summary>The player properties that the lobby's host and join buttons give.</summary>
        static Dictionary<PlayerPropertyType, object> PlayerProperties()
        {
            return new Dictionary<PlayerPropertyType, object>
            {
                { PlayerPropertyType.Name, NetworkGameState.LocalPlayerName },
                { PlayerPropertyType.ClientId, -1 },
                { PlayerPropertyType.Ready, true },
                { PlayerPropertyType.WaitingInScene, false },
                { PlayerPropertyType.UnitsSetupDone, false },
                { PlayerPropertyType.PlayerIndex, -1 },
                { PlayerPropertyType.AliveAtEndOfMatch, false },
            };
        }

        /// <summary>Runs frames (paced by the clock: the LAN answers over UDP) until the task ends.</summary>
        static bool Run(Func<Task<bool>> start)
        {
            Task<bool> task = start();
            Engine.RunUntil(() => task.IsCompleted, TaskSeconds, true);
            return task.IsCompleted && task.Status == TaskStatus.RanToCompletion && task.Result;
        }

        static void Report(string command, bool result)
        {
            Console.WriteLine($"lan {command}: {(result ? "done" : "failed")}");
        }
    }
}
