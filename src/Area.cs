/*
 * Models a map zone that the player unlocks by paying a price, either at once or after a timer,
 * and that then grants a reward. DoUnlock takes the payment and then either finishes the unlock or
 * starts the timer. A later DoUnlock call, once the timer has run out, completes the unlock. Set
 * stores the flag and, on its first call, resolves the zone's pathfinding nodes and tags them and
 * the map with the zone index. Apply then refreshes the clickability of this zone and its
 * neighbours and raises the unlock events. Price, reward, unlock time and unlockability all go
 * through AreaManager.Controller. Only the zone index and any running timer are saved.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using Pathfinding;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Item = Mimenia.SDK.Items.Item;

[ExecuteInEditMode]
[SelectionBase]
public class Area : MonoBehaviour
{
	public static AreaManager AreaManager { get { return global::AreaManager.instance; } }

	public enum AreaMode
	{
		Normal,
		Frozen,
		Blocker,
	}

	public event Action<bool> OnUnlocked;
	public static event Action<Area, bool> OnGlobalUnlocked;

	public AreaMode Mode;
	/// <summary>
	/// The first read while the serialized field still holds -1 takes the next ID from
	/// AreaManager.GetFreeID. For example, with maxID at 4 the first read yields 5, and that value
	/// then stays with this zone.
	/// </summary>
	public int Index
	{
		get
		{
			if (index == -1)
			{
				index = global::AreaManager.instance.GetFreeID();
			}
			return index;
		}
	}
	[SerializeField]
	private int index = -1;

	[Tooltip("Если проставлена, то зона будет открыта по-умолчанию.")]
	public bool UnlockedByDefault;

	[Tooltip("Минимальный уровень для покупки")]
	public byte Level = 1;

	[Tooltip("Необходимый уровень населения для покупки")]
	public short Population;

	[SerializeField]
	[Tooltip("Стоимость разблокирования")]
	private List<Item> price = new List<Item>() { new Item(0, 100) };
	/// <summary>
	/// The inspector list is passed through the controller, which may replace it. The default
	/// AreaManager controller returns it unchanged.
	/// </summary>
	public List<Item> Price
	{
		get
		{
			return global::AreaManager.Controller.GetAreaPrice(this, price);
		}
	}

	[SerializeField]
	[Tooltip("Награда за разблокирование")]
	private List<Item> reward = new List<Item>();
	public List<Item> Reward
	{
		get
		{
			return global::AreaManager.Controller.GetAreaReward(this, reward);
		}
	}

	[SerializeField]
	[Tooltip("Время на открытие территории")]
	private int unlockTime;

	[HideInInspector]
	[Tooltip("Группы, к которым относится территория")]
	public uint GroupMask = 1;

	[Tooltip("По зоне можно кликать, даже если соседи не открыты")]
	public bool EnabledForClick;

	[SerializeField]
	[Tooltip("Связанные зоны, которые не контактируют напрямую")]
	private Area[] CustomNeighbours = new Area[0];
	public List<Area> Neighbours = new List<Area>(0);
	public ushort[] OwnedEntities = new ushort[0];

	/// <summary>
	/// A zone is openable while it is locked and at least one neighbour is unlocked. Find returns
	/// null when no neighbour matches, and Unity's implicit Object-to-bool conversion turns that
	/// null into false.
	/// </summary>
	public bool EnabledForOpen { get { return !Unlocked && Neighbours.Find(_a => _a.Unlocked); } }

	/// <summary>
	/// Static and shared by every zone. Each zone's Awake writes its OwnedEntities ids into it, and
	/// GetDefaultArea returns null for an id that no zone has written.
	/// </summary>
	public static readonly Dictionary<ushort, Area> entity2area = new Dictionary<ushort, Area>(200);
	public static Area GetDefaultArea(ushort _istanceId)
	{
		return entity2area.GetOrDefault(_istanceId, null);
	}

	public bool Unlocked { get; private set; }

	/// <summary>
	/// Starts at -1, and UnlockTime uses it only when it is positive. DoUnlock fixes it at payment
	/// so the duration cannot change while the timer runs. Resetting it to 0 makes the controller
	/// supply the time again.
	/// </summary>
	private int unlockTimeCached = -1;

	public int UnlockTime
	{
		get
		{
			return unlockTimeCached > 0 ? unlockTimeCached : global::AreaManager.Controller.GetAreaUnlockTime(this, unlockTime);
		}
	}

	public long UnlockFinishTime
	{
		get
		{
			return unlockFinishTime;
		}
		// A finish time in the future raises OnTimerBegin and starts the polling coroutine. Zero
		// or a past time stops every coroutine on this component.
		set
		{
			unlockFinishTime = value;
			if (value > Clocks.time)
			{
				OnTimerBegin.Execute(this);
				StartCoroutine(RWaitForTimer());
			}
			else
			{
				StopAllCoroutines();
			}
		}
	}
	private long unlockFinishTime;

	[Obsolete("Use Price instead")]
	public List<Item> ItemPrice { get { return Price; } }

	/// <summary>
	/// Sums each price item's basic price times its count. For example, 100 units of an item with
	/// basic price 2 give 200, and an empty price gives 0.
	/// </summary>
	public int BasicPrice
	{
		get
		{
			var _res = 0;
			foreach (var _item in Price)
			{
				_res += _item.Data.BasicPrice * (int)_item.Count;
			}
			return _res;
		}
	}

	/// <summary>
	/// The default controller also shows a level or population message when it returns false.
	/// </summary>
	public bool HaveError()
	{
		return !global::AreaManager.Controller.GetAreaUnlockable(this);
	}

	/// <summary>
	/// Stays null until the first Set call fills it.
	/// </summary>
	public List<GridNode> Nodes { get { return nodes; } }
	[SerializeField]
	private int[] nodesSerialized = new int[0];
	private List<GridNode> nodes;

	/// <summary>
	/// Cached in Awake. Center and ZoneBorder read it, so they only work after Awake has run.
	/// </summary>
	[NonSerialized]
	public Transform Transform;
	public Vector3 Center { get { return Transform.position; } set { Transform.position = value; } }
	public Vector3 Size;
	/// <summary>
	/// An axis-aligned box centred on the transform, with Size as its full extents. The setter
	/// moves the transform.
	/// </summary>
	public Bounds ZoneBorder
	{
		get
		{
			return new Bounds(Transform.position, Size);
		}
		set
		{
			Transform.position = value.center;
			Size = value.size;
		}
	}

	public bool IsClickable { get; private set; }

	/// <summary>
	/// The static constructor subscribes this to OnGlobalUnlocked, so it runs on every status
	/// refresh of every zone. It sets each owned entity's clickability for this zone and skips ids
	/// that have no entity or no map-object data. Frozen zones also make their entities
	/// non-draggable.
	/// </summary>
	static void ReenableEntities(Area _area, bool _b)
	{
		var _entities = Player.Active.Entities;
		foreach (var _instanceId in _area.OwnedEntities)
		{
			var _entity = _entities.GetEntityByID(_instanceId);
			if (_entity == null)
				continue;
			var _data = _entity.GetData<ComponentMapObjectData>();
			if (_data == null)
				continue;
			_data.IsClickableSet(_area, _b);
			if (_area.Mode == AreaMode.Frozen)
			{
				_data.IsDraggable = false;
			}
		}
	}

	private void Awake()
	{
		Transform = transform;
		foreach (var _instanceId in OwnedEntities)
		{
			entity2area.Replace(_instanceId, this);
		}
	}

	static Area()
	{
		OnGlobalUnlocked += ReenableEntities;
	}

	/// <summary>
	/// Returns false when the zone is already unlocked or its timer is still running. With an
	/// expired timer, it clears the timer, unlocks, hides the highlight, plays the puff and grants
	/// the reward. Otherwise it returns true once payment has been requested, and the unlock
	/// happens inside the callback passed to Payment.Pay.
	/// </summary>
	public bool DoUnlock()
	{
		if (Unlocked)
			return false;
		if (UnlockFinishTime > 0)
		{
			if (Clocks.time >= UnlockFinishTime)
			{
				UnlockFinishTime = 0;
				unlockTimeCached = 0;
				Set(true, true);
				ToggleHighlight(false);
				if (Unlocked)
				{
					ClickerObjectBase.PlayPuff(transform.position, "Puff");
				}
				TakeReward();
				return true;
			}
			return false;
		}
		var _price = Price;
		Payment.Pay(_price, StatisticTag.AREA, () =>
		{
			// The time is read before caching, so once it is cached later reads return the same
			// value. For example, 60 at a clock of 1000 gives a finish time of 1060.
			var _ufd = UnlockTime;
			unlockTimeCached = UnlockTime;
			if (_ufd > 0)
			{
				UnlockFinishTime = Clocks.time + UnlockTime;
			}
			else
			{
				// A zero unlock time skips the timer and unlocks at once.
				UnlockFinishTime = 0;
				Set(true, true);
				ToggleHighlight(false);
				TakeReward();
			}
		}, null, global::AreaManager.instance.gameObject);
		return true;
	}

	/// <summary>
	/// The reward effects are collected between EffectDelayBegin and EffectDelayEnd and retargeted
	/// to this zone's object before they run. Without that they would originate from the manager's
	/// object passed to AddItems.
	/// </summary>
	void TakeReward()
	{
		Player.Current.Items.EffectDelayBegin();
		Player.Current.Items.AddItems(
			Reward,
			global::AreaManager.instance.gameObject,
			StatisticTag.SLOTBUY,
			ProcessMethod.NoCheck,
			DisplayType.Normal
		);
		var _stack = Player.Current.Items.EffectDelayEnd();
		foreach (var _obj in _stack.Stack)
		{
			_obj.Object = gameObject;
		}
		Player.Current.Items.EffectDelayExecute(_stack);
	}

	/// <summary>
	/// Nodes are looked up and tagged only on the first call, because nodes stays non-null
	/// afterwards. Passing false skips Apply, which lets AreaManager set every zone before any
	/// clickability is evaluated.
	/// </summary>
	public void Set(bool _unlocked, bool _applyColliders = true)
	{
		Unlocked = _unlocked;
		if (nodes == null)
		{
			GetNodes();
			ApplyNavArea(index);
		}
		if (_applyColliders)
		{
			Apply();
		}
	}

	/// <summary>
	/// Polls once per frame and fires OnTimerEnd exactly once when the clock reaches the finish
	/// time. It does not unlock anything; DoUnlock must still be called.
	/// </summary>
	IEnumerator RWaitForTimer()
	{
		while (true)
		{
			yield return null;
			if (Clocks.time < UnlockFinishTime)
				continue;
			OnTimerEnd.Execute(this);
			yield break;
		}
	}

	public static Action<Area> OnTimerBegin;
	public static Action<Area> OnTimerEnd;

	/// <summary>
	/// Does nothing when no timer is running. The gem cost comes from the remaining time. If the
	/// player cannot pay, the bank UI opens. On success the finish time becomes now, which also
	/// stops the coroutine through the setter, and the zone stays locked until DoUnlock runs.
	/// </summary>
	public void SpeedUp()
	{
		if (UnlockFinishTime <= 0 || Clocks.time >= UnlockFinishTime)
		{
			return;
		}
		var _item = new Item(ItemDatabase.instance.bankCurrency, GamePricing.SpeedUpPrice(UnlockFinishTime - Clocks.time));
		if (!Player.Current.Items.RemoveItem(_item, global::AreaManager.instance.gameObject, StatisticTag.SPEED_UP))
		{
			UIBank.ShowGem(StatisticTag.RECIPE_SPEEDUP);
			return;
		}
		UnlockFinishTime = Clocks.time;
		StopAllCoroutines();
		OnTimerEnd.Execute(this);
	}

	/// <summary>
	/// Uses nodes, so it needs an earlier Set call.
	/// </summary>
	public void ToggleHighlight(bool show)
	{
		if (show)
		{
			AreaHighlight.instance.ShowHighlight(nodes);
		}
		else
		{
			AreaHighlight.instance.HideHighlight();
		}
	}

	/// <summary>
	/// Neighbours are refreshed because their EnabledForOpen depends on this zone's Unlocked flag.
	/// </summary>
	public void Apply(bool _recursive = true)
	{
		ApplyUnlockStatus();
		if (_recursive)
		{
			foreach (var _neighbour in Neighbours)
			{
				_neighbour.ApplyUnlockStatus();
			}
		}
	}

	private void ApplyUnlockStatus()
	{
		// This reads as (!Unlocked && EnabledForClick) || EnabledForOpen. An unlocked zone is
		// therefore never clickable, and its object is deactivated.
		IsClickable = !Unlocked && EnabledForClick || EnabledForOpen;
		gameObject.SetActive(IsClickable);

		// Only Normal zones are added to or removed from AreasUnlocked here.
		if (Mode == AreaMode.Normal)
		{
			if (Unlocked)
			{
				global::AreaManager.instance.AreasUnlocked.AddOnce(this);
			}
			else
			{
				global::AreaManager.instance.AreasUnlocked.Remove(this);
			}
		}
		
		// Both events fire on every refresh, even when Unlocked has not changed.
		OnUnlocked.Execute(Unlocked);
		OnGlobalUnlocked.Execute(this, Unlocked);
	}

	#region Serialization
	/// <summary>
	/// Returns null for zones unlocked by default and for locked zones with no timer, so that
	/// BeforeDeserialize can restore them. Otherwise it writes the index, plus the finish time and
	/// cached duration while a timer runs. For example, a plain unlocked zone gives {"i":7}.
	/// </summary>
	public JsonObject Serialize()
	{
		if (UnlockedByDefault)
		{
			return null;
		}
		if (!Unlocked && UnlockFinishTime <= 0)
		{
			return null;
		}
		var _json = new JsonObject();
		_json["i"] = Index;
		if (UnlockFinishTime > 0)
		{
			_json["t"] = UnlockFinishTime;
			_json["tc"] = unlockTimeCached;
		}
		return _json;
	}

	/// <summary>
	/// Resets the zone to its default state without applying, so saved entries only need to record
	/// the differences.
	/// </summary>
	public void BeforeDeserialize()
	{
		UnlockFinishTime = 0;
		unlockTimeCached = 0;
		Set(UnlockedByDefault, false);
	}

	/// <summary>
	/// Accepts either an object or a bare integer index. A positive "t" restarts the timer, and
	/// anything else unlocks the zone. An index outside areasOrdered returns null and the entry is
	/// ignored.
	/// </summary>
	static public void Deserialize(object _data)
	{
		int _areaIndex;
		long _finishTime;
		var _json = _data as JsonObject;
		if (_json != null)
		{
			_areaIndex = JSONHelper.Get<int>(_json, "i", -1);
			_finishTime = JSONHelper.Get<long>(_json, "t", 0);
		}
		else
		{
			_areaIndex = Extensions.Cast<int>(_data, -1);
			_finishTime = 0;
		}
		var _area = global::AreaManager.instance[_areaIndex];
		if (_area != null)
		{
			if (_finishTime > 0)
			{
				_area.UnlockFinishTime = _finishTime;
			}
			else
			{
				_area.Set(true, false);
			}
		}
	}

	public void Deserialize()
	{
		UnlockFinishTime = 0;
		unlockTimeCached = 0;
		Set(true, false);
	}

	/// <summary>
	/// Requires AstarPath.active to hold a grid graph.
	/// </summary>
	void GetNodes()
	{
		var _graph = AstarPath.active.astarData.gridGraph;
		nodes = new List<GridNode>(nodesSerialized.Length);
		foreach (var _node in nodesSerialized)
		{
			nodes.Add(_graph.nodes[_node]);
		}
	}

	/// <summary>
	/// Writes the zone index into each node and into MapSimple for the zone bounds. AreaManager
	/// reads it back through MapSimple.AreaGet.
	/// </summary>
	void ApplyNavArea(int index)
	{
		foreach (var _node in nodes)
		{
			_node.area = index;
		}
		MapSimple.Instance.AreaSet(ZoneBorder, index);
	}
	#endregion

	public bool IsInside(Vector3 _position)
	{
		return _position.IsInside(ZoneBorder);
	}

	/// <summary>
	/// The tested bounds shrink by 0.05 per axis, so a box that only touches the border does not
	/// count. For example, size 1 becomes 0.95.
	/// </summary>
	public bool IsInside(Bounds _bounds)
	{
		return ZoneBorder.Intersects(new Bounds(_bounds.center, _bounds.size - Vector3.one * 0.05f));
	}
}
