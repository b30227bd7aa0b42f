/*
 * Saves and restores zone progress as an "o" array of per-zone entries. Serialize returns null
 * when no zone has anything to save. Deserialize resets every zone, replays the entries and then
 * runs AreaManager.Apply. currentData keeps the current player's last data so OnActivated can
 * restore it. ApplyAreas re-applies the zones after this component's player finishes loading.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;

public class AreaSavedata : PlayerStored
{
	public const string NameShort = "zn";
	public const string NameFull = "Zones";

	private void Awake()
	{
		Player.OnAfterLoaded += ApplyAreas;
	}

	void OnDestroy()
	{
		Player.OnAfterLoaded -= ApplyAreas;
	}

	private JsonObject currentData;

	public override void Deserialize(JsonObject _data)
	{
		if (Player.Active.IsCurrent())
			currentData = _data;
		foreach (var _area in AreaManager.instance.Areas)
		{
			_area.BeforeDeserialize();
		}
		var _areas = JSONHelper.Get<JsonArray>(_data, "o", null);
		if (_areas != null)
		{
			for (var _i = _areas.Count - 1; _i >= 0; _i--)
			{
				Area.Deserialize(_areas[_i]);
			}
		}
		AreaManager.instance.Apply();
	}

	public override JsonObject Serialize()
	{
		var _json = new JsonArray();
		foreach (var _area in AreaManager.instance.Areas)
		{
			var _data = _area.Serialize();
			if (_data != null)
				_json.Add(_data);
		}
		// An empty object is kept here so that reactivating the save resets every zone to its
		// defaults.
		if (_json.Count == 0)
		{
			if (Player.Active.IsCurrent())
				currentData = new JsonObject();
			return null;
		}
		var _result = new JsonObject();
		_result["o"] = _json;
		if (Player.Active.IsCurrent())
			currentData = _result;
		return _result;
	}

	public override void OnActivated()
	{
		Deserialize(currentData);
	}

	void ApplyAreas(Player player, bool isFirstLoad)
	{
		if (player == Player)
		{
			AreaManager.instance.Apply();
		}
	}
}
