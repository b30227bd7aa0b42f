/*
 * Per-player component holding a JSON object of custom data keyed by string, plus a static
 * registry of serializer pairs shared by all instances. Game code either writes values directly
 * with Set or registers callbacks with SerializationSubscribe. On Serialize each registered
 * callback's output overwrites its key in the stored object, and on Deserialize each registered
 * callback receives its key's value or null. Static accessors resolve a null player to
 * Player.Current and find the component on it.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

public class PlayerData : Mimenia.SDK.PlayerStored
{
	private class Serializator
	{
		public SerializatorDelegate<object> Serialize;
		public DeserializatorDelegate<object> Deserialize;

		public Serializator(SerializatorDelegate<object> _serialize, DeserializatorDelegate<object> _deserialize)
		{
			Serialize = _serialize;
			Deserialize = _deserialize;
		}
	}

	public delegate T SerializatorDelegate<out T>(Mimenia.SDK.Player _player);

	public delegate void DeserializatorDelegate<in T>(Mimenia.SDK.Player _player, T _data);

	public const string NameShort = "cdt";
	public const string NameFull = "Custom Data";

	/// <summary>
	/// Keyed by the same strings as currentData; it is static, so a subscription applies to every
	/// player's PlayerData.
	/// </summary>
	private static readonly Dictionary<string, Serializator> CustomSerializers = new Dictionary<string, Serializator>();
	
	private JsonObject currentData = new JsonObject();

	public static bool SerializationSubscribe<T>(string _key, SerializatorDelegate<T> _onSerialize, DeserializatorDelegate<T> _onDeserialize)
	{
		// An existing key is kept as is; the caller gets false and its handlers are not
		// registered.
		if (CustomSerializers.ContainsKey(_key))
		{
			return false;
		}

		// Typed handlers are wrapped to take and return object, converting incoming data to T with
		// Cast. A null handler stays null, so that direction is skipped.
		SerializatorDelegate<object> serializeHandler = _onSerialize == null ? null : _player => _onSerialize(_player);
		DeserializatorDelegate<object> desirializeHandler = _onDeserialize == null ? null :   (_player, _data) => _onDeserialize(_player, _data.Cast<T>());

		CustomSerializers.Add(_key, new Serializator(serializeHandler, desirializeHandler));
		return true;
	}

	public static void SerializationUnsubscribe(string _key)
	{
		CustomSerializers.Remove(_key);
	}

	protected static PlayerData Get([CanBeNull] Mimenia.SDK.Player _player = null)
	{
		if (_player == null)
		{
			_player = Mimenia.SDK.Player.Current;
		}

		return _player.GetComponent<PlayerData>();
	}

	/// <summary>
	/// Очистить данные
	/// </summary>
	/// <param name="_key">Ключ, данные по которому нужно очистить.<br/>
	/// Если null, очистит всё.
	/// </param>
	/// <param name="_player">Игрок, для которого очистить. Если null - текущий</param>
	public static void ClearData([CanBeNull] string _key = null, [CanBeNull] Mimenia.SDK.Player _player = null)
	{
		PlayerData pd = Get(_player);
		if (pd != null)
		{
			if (_key != null)
			{
				pd.currentData.Remove(_key);
			}
			else
			{
				pd.currentData.Clear();
			}
		}
	}

	/// <summary>
	/// Получить кастомные данные
	/// </summary>
	/// <param name="_key">Ключ по которому получить</param>
	/// <param name="_refresh">Обновить данные? Долго</param>
	/// <param name="_player">Игрок, для которого получить. Если null - текущий</param>
	/// <typeparam name="T">Тип, возвращаемого объекта</typeparam>
	[CanBeNull]
	public static T Get<T>(string _key, bool _refresh = false, Mimenia.SDK.Player _player = null)
	{
		// Resolved here, not only inside Get, because the serializer below needs the actual
		// player.
		if (_player == null)
		{
			_player = Mimenia.SDK.Player.Current;
		}

		PlayerData pd = Get(_player);
		if (pd != null)
		{
			// Without refresh the value comes from the stored object, which may be stale until the
			// next Serialize.
			if (_refresh == false)
			{
				return JSONHelper.Get<T>(pd.currentData, _key);
			}

			Serializator serializator = CustomSerializers.ContainsKey(_key) ? CustomSerializers[_key] : null;
			if (serializator == null || serializator.Serialize == null)
			{
				return JSONHelper.Get<T>(pd.currentData, _key);
			}

			// With refresh the registered serializer runs now for this player, and its result is
			// returned without being written into currentData.
			return serializator.Serialize(_player).Cast<T>();
		}

		return default(T);
	}

	/// <summary>
	/// Установить кастомные данные
	/// </summary>
	/// <param name="_key">Ключ по которому установить</param>
	/// <param name="_object">Данные</param>
	/// <param name="_player">Игрок, для которого установить. Если null - текущий</param>
	public static void Set(string _key, object _object, [CanBeNull] Mimenia.SDK.Player _player = null)
	{
		PlayerData pd = Get(_player);

		if (pd == null)
		{
			return;
		}

		// If the key has a registered serializer, the next Serialize overwrites this value.
		pd.currentData[_key] = _object;
	}

	public override JsonObject Serialize()
	{
		foreach (KeyValuePair<string, Serializator> pair in CustomSerializers)
		{
			if (pair.Value.Serialize != null)
			{
				currentData.Replace(pair.Key, pair.Value.Serialize(Player));
			}
		}

		// Returns the stored object itself with registered keys refreshed; keys set only through
		// Set are kept.
		return currentData;
	}

	public override void Deserialize(JsonObject _data)
	{
		currentData = _data;

		foreach (KeyValuePair<string, Serializator> pair in CustomSerializers)
		{
			if (pair.Value.Deserialize != null)
			{
				// Handlers run even when _data is null or lacks their key, and in that case they
				// receive null.
				pair.Value.Deserialize(Player, _data == null || !_data.ContainsKey(pair.Key) ? null : _data[pair.Key]);
			}
		}

		// Replaced only after the handlers have run, so a null input still leaves an empty object
		// for later Get and Set calls.
		if (currentData == null)
		{
			currentData = new JsonObject();
		}
	}
}
