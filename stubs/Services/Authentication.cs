// Stand-in for Unity Gaming Services Authentication (Unity.Services.Authentication): anonymous sign-in in this process,
// one anonymous player per profile.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unity.Services.Core;

namespace Unity.Services.Authentication
{
    public interface IAuthenticationService
    {
        bool IsSignedIn { get; }
        string PlayerId { get; }
        string Profile { get; }
        Task SignInAnonymouslyAsync();
        /// <summary>clearCredentials: the next anonymous sign-in is a new player (new PlayerId).</summary>
        void SignOut(bool clearCredentials = false);
        /// <summary>Signed out only: the next sign-in is the anonymous player of that profile.</summary>
        void SwitchProfile(string profile);
    }

    public static class AuthenticationService
    {
        static InProcessAuthenticationService s_instance = new InProcessAuthenticationService();

        public static IAuthenticationService Instance => s_instance;

        internal static void ResetState()
        {
            s_instance = new InProcessAuthenticationService();
        }
    }

    internal sealed class InProcessAuthenticationService : IAuthenticationService
    {
        const string IdCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        static readonly Random s_random = new Random();

        readonly Dictionary<string, string> _cachedPlayerIds = new Dictionary<string, string>();

        public bool IsSignedIn { get; private set; }

        public string PlayerId => IsSignedIn ? _cachedPlayerIds[Profile] : null;

        public string Profile { get; private set; } = "default";

        /// <summary>
        /// Completes at once in this process, unlike Unity's, which signs in through the
        /// authentication service over the network.
        /// </summary>
        public Task SignInAnonymouslyAsync()
        {
            if (!UnityServices.Initialized)
            {
                return Task.FromException(new InvalidOperationException("Unity Services are not initialized: call UnityServices.InitializeAsync() first."));
            }
            if (IsSignedIn)
            {
                return Task.FromException(new InvalidOperationException("The player is already signed in."));
            }
            if (!_cachedPlayerIds.ContainsKey(Profile))
            {
                char[] id = new char[28];
                lock (s_random)
                {
                    for (int i = 0; i < id.Length; i++)
                    {
                        id[i] = IdCharacters[s_random.Next(IdCharacters.Length)];
                    }
                }
                _cachedPlayerIds[Profile] = new string(id);
            }
            IsSignedIn = true;
            return Task.CompletedTask;
        }

        public void SignOut(bool clearCredentials = false)
        {
            IsSignedIn = false;
            if (clearCredentials)
            {
                _cachedPlayerIds.Remove(Profile);
            }
        }

        public void SwitchProfile(string profile)
        {
            if (IsSignedIn)
            {
                throw new InvalidOperationException("Sign out before switching profiles.");
            }
            Profile = profile;
        }
    }
}
