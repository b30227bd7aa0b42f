/*
 * Scene singleton that holds the zone lists and hands out zone IDs. It also acts as the default
 * AreaInfoController and turns clicks on empty ground into zone selection. Awake publishes the
 * instance and creates AreasUnlocked. It also counts the zones unlocked by default, subscribes to
 * GameCamera.OnEmptyClick and picks the controller. Apply brings every zone's state and
 * clickability up to date and then raises OnAreasApplied. The indexer resolves an area index
 * through areasOrdered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using UnityEngine;

using Object = UnityEngine.Object;

[ExecuteInEditMode]
public class AreaManager : AreaInfoController
{
	public static AreaManager instance;

	[SerializeField]
	private int maxID = -1;
	public int MaxID
	{
		get
		{
			return maxID;
		}
	}
	/// <summary>
	/// Pre-increments the serialized counter, so IDs start at 0 when maxID is -1.
	/// </summary>
	public int GetFreeID()
	{
		return ++maxID;
	}

	[SerializeField]
	private List<Area> allAreas = new List<Area>();
	[SerializeField]
	private List<Area> areas = new List<Area>();
	public List<Area> Areas
	{
		get
		{
			return areas;
		}
	}
	[SerializeField]
	private Area[] areasOrdered = new Area[0];
	[SerializeField]
	private List<Area> blockers = new List<Area>();
	public List<Area> Blockers
	{
		get
		{
			return blockers;
		}
	}
	public List<Area> AllAreas
	{
		get
		{
			return allAreas;
		}
	}

	[NonSerialized]
	public List<Area> AreasUnlocked;
	[NonSerialized]
	public int UnlockedByDefaultCount;

	public List<Area> AreasInProgress
	{
		get { return AllAreas.FindAll(x => x.UnlockFinishTime > 0); }
	}

	private Area selectedArea;

	public string[] Groups = new[]
	{
		"Default",
	};

	/// <summary>
	/// Returns null for an index outside areasOrdered.
	/// </summary>
	public Area this[int _index]
	{
		get { return areasOrdered.IsInRange(_index) ? areasOrdered[_index] : null; }
	}
	public static Area GetArea(int _index)
	{
		return instance[_index];
	}

	/// <summary>
	/// True only for a zone that exists, is unlocked and is in Normal mode.
	/// </summary>
	public static bool GetAvailable(int _index)
	{
		Area _area = instance[_index];
		return _area != null && _area.Unlocked && _area.Mode == Area.AreaMode.Normal;
	}

	/// <summary>
	/// A missing zone counts as unlocked. For example, an index of -1 gives true.
	/// </summary>
	public static bool GetUnlocked(int _index)
	{
		Area _area = instance[_index];
		return _area == null || _area.Unlocked;
	}

	static public event Action OnAreasApplied;

	private static AreaInfoController controller;
	/// <summary>
	/// Falls back to the manager itself when no CustomController is assigned. The choice is cached
	/// in a static field.
	/// </summary>
	public static AreaInfoController Controller
	{
		get
		{
			if (controller == null)
			{
				controller = instance.CustomController ?? instance;
			}
			return controller;
		}
		private set
		{
			controller = value;
		}
	}

	private void Awake()
	{
		instance = this;
		AreasUnlocked = new List<Area>(AllAreas.Count);
		GameCamera.OnEmptyClick += OnEmptyClick;
		UnlockedByDefaultCount = 0;
		foreach (var _area in Areas)
		{
			if (_area.UnlockedByDefault)
			{
				UnlockedByDefaultCount++;
			}
		}
		Controller = CustomController ?? this;
	}

	void OnDestroy()
	{
		GameCamera.OnEmptyClick -= OnEmptyClick;
	}

	/// <summary>
	/// This runs in two passes. All Normal and Blocker zones get their flags first, so the second
	/// pass sees final neighbour states when it evaluates EnabledForOpen. Apply(false) skips
	/// neighbour refreshes because every zone is visited anyway.
	/// </summary>
	public void Apply()
	{
		foreach (var _area in Areas)
		{
			_area.Set(_area.Unlocked || _area.UnlockedByDefault, false);
		}
		foreach (var _blocker in Blockers)
		{
			_blocker.Set(_blocker.Unlocked || _blocker.UnlockedByDefault, false);
		}
		foreach (var _zone in AllAreas)
		{
			_zone.Apply(false);
		}
		if(OnAreasApplied != null)
			OnAreasApplied();
	}

	public AreaInfoController CustomController;

	/// <summary>
	/// Checks level first, then population. Each failure also shows a message to the player.
	/// </summary>
	public override bool GetAreaUnlockable(Area _area)
	{
		if (Player.Current.level < _area.Level)
		{
			var _msg = string.Format(Language.Get("Level_needed"), _area.Level);
			SoaringText.instance.Init(_msg);
			return false;
		}
		if (Player.Current.Population.Value < _area.Population)
		{
			NeedPeopleMessages.Instance.Show(false);
			return false;
		}
		return true;
	}

	/// <summary>
	/// The default controller returns the inspector values unchanged; this also holds for the
	/// reward and the time below.
	/// </summary>
	public override List<Item> GetAreaPrice(Area _area, List<Item> _customPrice)
	{
		return _customPrice;
	}

	public override List<Item> GetAreaReward(Area _area, List<Item> _customReward)
	{
		return _customReward;
	}

	public override int GetAreaUnlockTime(Area _area, int _customTime)
	{
		return _customTime;
	}

	public void Activate(int areaIndex)
	{
		// A second click on the selected zone fires OnActivate and shows its highlight again (a
		// closed window hides it); clicking another zone selects it instead.
		if (selectedArea == this[areaIndex])
		{
			selectedArea.ToggleHighlight(true);
			if (OnActivate != null) OnActivate();
		}
		else Select(areaIndex);
	}

	static public Action OnActivate;

	private void Select(int areaIndex)
	{
		if (selectedArea != null)
		{
			Deselect();
		}
		selectedArea = this[areaIndex];
		selectedArea.ToggleHighlight(true);
	}

	private void Deselect()
	{
		if (selectedArea != null)
		{
			selectedArea.ToggleHighlight(false);
			selectedArea = null;
		}
	}
	/// <summary>
	/// Ignored unless the active player is the current one. The area index comes from MapSimple,
	/// which ApplyNavArea filled. A clickable zone is activated and reported to the GUI, and any
	/// other click clears the selection.
	/// </summary>
	private void OnEmptyClick()
	{
		if (!Player.Active.IsCurrent())
			return;
		Vector3 _point = GameCamera.instance.ScreenPointToNavCoord();
		int _area = MapSimple.Instance.AreaGet(_point);
		var _areaId = this[_area];
		if (_areaId != null && _areaId.IsClickable)
		{
			Activate(_area);
			GUIManager.Instance.OnAreaSelect(_areaId);
		}
		else Deselect();
	}

	public static Area FindArea(Vector3 _position)
	{
		return instance[MapSimple.Instance.AreaGet(_position)];
	}
}
