/*
 * Makes a session hosted on the local machine that matches the host-session interface. The
 * LocalSession base keeps the state in protected fields, and this class re-declares some
 * properties so they gain setters. Saving, removing players and deleting are passed on
 * synchronously to the LocalNetworkService component on the NetworkManager. The password is
 * serialized along with the base session data.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unity.Services.Multiplayer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Framework;
using Unity.Netcode;
using System.Net;

public class LocalHostSession : LocalSession, IHostSession
{
    public new IReadOnlyList<IPlayer> Players
    {
        get
        {
            return (IReadOnlyList<IPlayer>)base.Players;
        }
        set
        {
            // The assigned list must really be a LocalPlayer array, or the cast throws.
            _players = (LocalPlayer[])value;
        }
    }
    public new string Name
    {
        get
        {
            return base.Name;
        }
        set
        {
            _name = value;
        }
    }
    public new bool IsPrivate
    {
        get
        {
            return base.IsPrivate;
        }
        set
        {
            _isPrivate = value;
        }
    }
    public new bool IsLocked
    {
        get
        {
            return base.IsLocked;
        }
        set
        {
            _isLocked = value;
        }
    }
    public new string Host
    {
        get
        {
            return base.Host;
        }
        set
        {
            _hostPlayerID = value;
        }
    }
    protected string _password;
    public string Password
    {
        set
        {
            _password = value;
        }
        get
        {
            return _password;
        }
    }

    public LocalHostSession(SessionOptions options, ushort transportPort, IPEndPoint hostEndPoint)
    {
        _name = options.Name;
        // A null password is stored as an empty string, so _hasPassword is false for both null and
        // empty.
        _password = options.Password == null ? "" : options.Password;
        _isPrivate = options.IsPrivate;
        _isLocked = options.IsLocked;
        _type = options.Type;
        _properties = options.SessionProperties;
        _maxPlayers = options.MaxPlayers;
        _transportPort = transportPort;
        _state = SessionState.Connected;
        _hasPassword = !string.IsNullOrEmpty(_password);
        using (new TemporaryRandomSeed())
        {
            // The join code is 8 characters and the session ID is 16.
            _joinCode = RandomUtils.GetRandomCharacters(8, true, true, true);
            _sessionID = RandomUtils.GetRandomCharacters(16, true, true, true);
        }
        // The host starts as the only player, at index 0, and is both the current player and the
        // host.
        _players = new LocalPlayer[1];
        _players[0] = new LocalPlayer(options.PlayerProperties,hostEndPoint);
        _currentPlayerID = _players[0].Id;
        _hostPlayerID = _players[0].Id;
    }
    public void SetProperties(Dictionary<string, SessionProperty> properties)
    {
        // Replaces the dictionary reference, whereas SetProperty writes into whatever dictionary
        // is currently held.
        _properties = properties;
    }

    public void SetProperty(string key, SessionProperty property)
    {
        _properties[key] = property;
    }

    public Task SavePropertiesAsync()
    {
        NetworkManager.Singleton.GetComponent<LocalNetworkService>().SaveCurrentSessionProperties();
        // The save finishes before returning, so the task is already complete.
        return Task.CompletedTask;
    }

    public Task SavePlayerDataAsync(string playerId)
    {
        NetworkManager.Singleton.GetComponent<LocalNetworkService>().SavePlayerProperties(playerId);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The removal runs synchronously, and the returned task is already complete.
    /// </summary>
    public Task RemovePlayerAsync(string playerId)
    {
        NetworkManager.Singleton.GetComponent<LocalNetworkService>().RemovePlayerFromCurrentSession(playerId);
        return Task.CompletedTask;
    }

    public Task DeleteAsync()
    {
        NetworkManager.Singleton.GetComponent<LocalNetworkService>().CancelCurrentSession();
        // The service cancels the session before the cancellation callback is raised.
        OnCancelled();
        return Task.CompletedTask;
    }

    public override void NetworkSerialize<T>(BufferSerializer<T> serializer)
    {
        base.NetworkSerialize(serializer);
        // The password is written after the base fields, so both sides must read and write in this
        // same order.
        serializer.SerializeValue(ref _password);
    }
}
