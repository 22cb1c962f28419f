/*
 * Maps the game's enum-keyed session and player properties to the string-keyed, string-valued
 * properties the multiplayer service stores. Every value is written with ToString and parsed back
 * according to the type requested on read. The plain Set methods only change local values, while
 * the SetAndPublish variants also start a save without awaiting it. The BufferSerializer
 * extensions write and read a whole property dictionary as a count followed by fields for each
 * entry, so the reading and writing branches must keep the same field order.
 */
using System;
using System.Collections.Generic;
using Framework;
using Unity.Netcode;
using Unity.Services.Multiplayer;

public static class SessionPropertyExtensions
{
	/// <summary>
	/// Keys are the enum member names, so SessionPropertyType.JoinCode is stored under "JoinCode".
	/// </summary>
	public static bool HasProperty(this ISession session, SessionPropertyType property)
	{
		return session.Properties.ContainsKey(property.ToString());
	}

	/// <summary>
	/// Indexes the dictionary directly, so a missing key throws; check HasProperty first. T must be
	/// one of the types that DeserializePropertyString handles.
	/// </summary>
	public static T GetProperty<T>(this ISession session, SessionPropertyType property)
	{
		return (T) DeserializePropertyString(typeof(T), session.Properties[property.ToString()].Value);
	}

	public static void SetProperty<T>(this IHostSession session, SessionPropertyType property, T value)
	{
		session.SetProperty(property.ToString(),
			new SessionProperty(SerializePropertyValue(typeof(T), value), VisibilityPropertyOptions.Public));
	}

	public static void SetAndPublishProperty<T>(this IHostSession session, SessionPropertyType property, T value)
	{
		session.SetProperty(property.ToString(),
			new SessionProperty(SerializePropertyValue(typeof(T), value), VisibilityPropertyOptions.Public));

		// The save is started but not awaited, so this returns before the service has the new
		// value.
		session.SavePropertiesAsync();
	}

	public static void SetAndPublishUnlockStateProperty(this IHostSession session, UnlockData unlock, MatchSettings.EMatchSettingStatus value)
	{
		// Unlock states are keyed by the unlock's GUID and stored as the enum's integer value,
		// which GetUnlockStateProperty parses back with int.Parse.
		session.SetProperty(unlock.GUID,
			new SessionProperty(((int)value).ToString(), VisibilityPropertyOptions.Public));

		session.SavePropertiesAsync();
	}
	
	public static MatchSettings.EMatchSettingStatus GetUnlockStateProperty(this ISession session, UnlockData unlock)
	{
		return (MatchSettings.EMatchSettingStatus) DeserializePropertyString(typeof(MatchSettings.EMatchSettingStatus), 
			session.Properties[unlock.GUID].Value);
	}

	public static T GetProperty<T>(this IReadOnlyPlayer player, PlayerPropertyType property)
	{
		return (T) DeserializePropertyString(typeof(T), player.Properties[property.ToString()].Value);
	}

	public static void SetProperty<T>(this IPlayer player, PlayerPropertyType property, T value)
	{
		player.SetProperty(property.ToString(),
			new PlayerProperty(SerializePropertyValue(typeof(T), value), VisibilityPropertyOptions.Public));
	}

	/// <summary>
	/// Saves through the manager's current session rather than anything tied to the player, so the
	/// player must belong to that session.
	/// </summary>
	public static void SetAndPublishProperty<T>(this IPlayer player, PlayerPropertyType property, T value, SessionManager sessionManager)
	{
		player.SetProperty(property.ToString(),
			new PlayerProperty(SerializePropertyValue(typeof(T), value), VisibilityPropertyOptions.Public));
			
		sessionManager.CurrentSession.SaveCurrentPlayerDataAsync();
	}
	
	/// <summary>
	/// Handles string, bool, int, ulong and EMatchSettingStatus, and throws ArgumentException for
	/// any other type. A bool is true only if the text equals "True" exactly, the form
	/// bool.ToString writes, so "true" reads as false; int and ulong parsing throws on malformed
	/// text.
	/// </summary>
	static object DeserializePropertyString(Type type, string stringValue)
	{
		if (type == typeof(string))
			return stringValue;

		if (type == typeof(bool))
			return stringValue == true.ToString();

		if (type == typeof(int))
			return int.Parse(stringValue);

		if (type == typeof(ulong))
			return ulong.Parse(stringValue);

		if (type == typeof(MatchSettings.EMatchSettingStatus))
			return (MatchSettings.EMatchSettingStatus) (int.Parse(stringValue));

		throw new ArgumentException();
	}

	/// <summary>
	/// Ignores the type argument and writes every value with ToString; a null value throws.
	/// </summary>
	static string SerializePropertyValue(Type type, object value)
	{
		return value.ToString();
	}

	/// <summary>
	/// Every entry is written as public, and a null value throws at GetType before anything is
	/// returned.
	/// </summary>
	public static Dictionary<string, SessionProperty> Serialize(this Dictionary<SessionPropertyType, object> valueDictionary)
	{
		var result = new Dictionary<string, SessionProperty>();

		foreach (var pair in valueDictionary)
		{
			result.Add(pair.Key.ToString(), new SessionProperty(SerializePropertyValue(pair.Value.GetType(), pair.Value), VisibilityPropertyOptions.Public));
		}

		return result;
	}

	public static Dictionary<string, PlayerProperty> Serialize(this Dictionary<PlayerPropertyType, object> valueDictionary)
	{
		var result = new Dictionary<string, PlayerProperty>();

		foreach (var pair in valueDictionary)
		{
			result.Add(pair.Key.ToString(), new PlayerProperty(SerializePropertyValue(pair.Value.GetType(), pair.Value), VisibilityPropertyOptions.Public));
		}

		return result;
	}

	/// <summary>
	/// Each entry is written as key, index, visibility and value, after a leading int count.
	/// Reading builds a new dictionary and replaces the ref argument.
	/// </summary>
	public static void SerializeValue<T>(this BufferSerializer<T> serializer, ref Dictionary<string, SessionProperty> sessionProperties) where T : IReaderWriter
	{
		if (serializer.IsReader)
        {
            var reader = serializer.GetFastBufferReader();
            reader.ReadValueSafe(out int count);
            // A count larger than the bytes left cannot be genuine, because each entry takes at
            // least one byte, so it is rejected before being used as the dictionary capacity.
            if (count < 0 || count > reader.Length - reader.Position)
            {
                throw new OverflowException("Invalid session property count: " + count);
            }
            sessionProperties = new Dictionary<string, SessionProperty>(count);

            for (var i = 0; i < count; i++)
            {
                reader.ReadValueSafe(out string key);
                reader.ReadValueSafe(out PropertyIndex index);
                reader.ReadValueSafe(out VisibilityPropertyOptions visibility);
                reader.ReadValueSafe(out string value);
                sessionProperties.Add(key, new SessionProperty(value, visibility, index));
            }
        }
        else
        {
            var writer = serializer.GetFastBufferWriter();
            // Keys and values are taken as two arrays and written pairwise by position, which
            // relies on both arrays coming out in the same order.
            var keys = sessionProperties.GetKeys();
            var values = sessionProperties.GetValues();
            var length = keys.Length;
		    
            writer.WriteValueSafe(length);
            for (var i = 0; i < keys.Length; i++)
            {
                writer.WriteValueSafe(keys[i]);
                var idx = values[i].Index;
                writer.WriteValueSafe(idx);
                var vis = values[i].Visibility;
                writer.WriteValueSafe(vis);
                writer.WriteValueSafe(values[i].Value);
            }
        }
	}
	
	/// <summary>
	/// Uses the same layout as the session version but without the index field, so the two formats
	/// cannot be read as each other.
	/// </summary>
	public static void SerializeValue<T>(this BufferSerializer<T> serializer, ref Dictionary<string, PlayerProperty> playerProperties) where T : IReaderWriter
	{
		if (serializer.IsReader)
        {
            var reader = serializer.GetFastBufferReader();
            reader.ReadValueSafe(out int count);
            if (count < 0 || count > reader.Length - reader.Position)
            {
                throw new OverflowException("Invalid player property count: " + count);
            }
            playerProperties = new Dictionary<string, PlayerProperty>(count);

            for (var i = 0; i < count; i++)
            {
                reader.ReadValueSafe(out string key);
                reader.ReadValueSafe(out VisibilityPropertyOptions visibility);
                reader.ReadValueSafe(out string value);
                playerProperties.Add(key, new PlayerProperty(value, visibility));
            }
        }
        else
        {
            var writer = serializer.GetFastBufferWriter();
            var keys = playerProperties.GetKeys();
            var values = playerProperties.GetValues();
            var length = keys.Length;
		    
            writer.WriteValueSafe(length);
            for (var i = 0; i < keys.Length; i++)
            {
                writer.WriteValueSafe(keys[i]);
                var vis = values[i].Visibility;
                writer.WriteValueSafe(vis);
                writer.WriteValueSafe(values[i].Value);
            }
        }
	}
}
