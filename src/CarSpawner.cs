/*
 * Keeps a level-capped number of pooled cars driving to visible target buildings. A car starts at
 * InPoint or at a random road point, drives to the road point nearest a random target, then goes
 * on to OutPoint. Targets holds the visible entities whose category is in PossibleTargets. After a
 * player load or re-enabling, InitCarSpawn places the first cars while the Respanwer loop tops up
 * the count. When a car stops, it goes back to the pool and the loop starts again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Road;
using UnityEngine;
using Random = UnityEngine.Random;

public class CarSpawner : MonoBehaviour {
	[SerializeField]
	private CarLevelSettings[] Settings;

	public int UnitsOnStart = 2;

	public TownUnit[] Cars = new TownUnit[0];

	[System.NonSerialized]
	public List<Unit> Existing;
	public EntityCategory[] PossibleTargets = new EntityCategory[0];

	[System.NonSerialized]
	public List<EntityView> Targets = new List<EntityView>();

	[VectorPositioner]
	public Vector3 InPoint;

	[VectorPositioner]
	public Vector3 OutPoint;

	public static CarSpawner Instance;

	private Coroutine routine;

	public int CommonCount => Existing.Count;

	/// <summary>
	/// Scans Settings from the end and returns MaxUnits of the first entry whose Level the player
	/// has reached. For example, entries (1,2),(5,4) give 4 at level 6, 2 at level 3, and the
	/// fallback 1 at level 0.
	/// </summary>
	public int CurrentCount {
		get {
			for (int i = Settings.Length - 1; i >= 0; i--) {
				if (Player.Current.level >= Settings[i].Level) {
					return Settings[i].MaxUnits;
				}
			}

			return 1;
		}
	}

	private bool isEnabled = true;

	public bool IsEnabled {
		get { return isEnabled; }
		set {
			if (isEnabled == value) return;
			isEnabled = value;
			if (!isEnabled) {
				Clear();
			}
			else {
				StartCoroutine(InitCarSpawn());
				Respawn();
			}
		}
	}

	void Awake() {
		Instance = this;
		Existing = new List<Unit>(CurrentCount);
		EntityBase.OnEntityVisibility += OnVisible;
		Player.OnBeforeLoad += (_player, _b) => { Targets.Clear(); };
		Player.OnAfterLoaded += OnLoad;
	}

	private void OnVisible(EntityView _entityView, bool _b) {
		if (System.Array.IndexOf(PossibleTargets, _entityView.Entity.EntityData.Category) < 0) return;
		if (_b) Targets.Add(_entityView);
		else Targets.Remove(_entityView);
	}

	private void Clear() {
		StopAllCoroutines();
		// routine is nulled so that a later Respawn can start a new loop after StopAllCoroutines.
		routine = null;
		for (int i = Existing.Count - 1; i >= 0; i--) {
			Despawn(Existing[i]);
		}

		Existing.Clear();
	}

	void OnLoad(Player _player, bool _b) {
		Clear();
		Existing = new List<Unit>(CurrentCount + 5);
		StartCoroutine(InitCarSpawn());
		Respawn();
	}

	IEnumerator InitCarSpawn() {
		var roadPoints = TheRoad.Instance.Points.Values.ToArray();
		yield return new WaitForSeconds(1f);
		for (int i = UnitsOnStart - 1; i >= 0; i--) {
			SpawnUnit(roadPoints.GetRandom().PointToWorld3D);
			yield return new WaitForSeconds(2f);
		}

	}

	TownUnit GetRandomPrefab() {
		return Cars.GetRandom();
	}

	void Respawn() {
		// The routine field keeps at most one Respanwer running, and StartCoroutine needs an
		// active object.
		if (routine == null && gameObject != null && gameObject.activeInHierarchy) {
			routine = StartCoroutine(Respanwer());
		}
	}

	void SpawnUnit(Vector3? _position = null) {
		// Gives up without spawning when the cap is reached or when no target is visible.
		if (CommonCount >= CurrentCount) return;
		var target = Targets.GetRandom(null);
		if (target == null) return;
		var prefab = GetRandomPrefab();
		if (prefab != null) {
			var instance = Spawn(prefab);
			Existing.Add(instance);
			instance.OnStop += OnStop;
			instance.transform.position = _position == null ? InPoint : _position.Value;
			var gg = AstarPath.active.astarData.gridGraph;
			var targetRoadPoint = TheRoad.GetNearestRoadPoint(gg.GetNearest(target.Transform.position).node);
			instance.Move(targetRoadPoint, OutPoint);
		}
	}

	/// <summary>
	/// Spawns one car every 20 to 50 seconds until the cap is reached, then clears routine and
	/// ends; OnStop starts it again when a car leaves.
	/// </summary>
	IEnumerator Respanwer() {
		yield return new WaitForSeconds(1f);
		while (true) {
			if (CommonCount >= CurrentCount) {
				routine = null;
				yield break;
			}

			SpawnUnit();
			yield return new WaitForSeconds(Random.Range(20f, 50f));
		}
	}

	void OnStop(Unit _townUnit) {
		// Uses Unity's null check, because a car can stop after this spawner has been destroyed.
		if (this == null) return;
		Despawn(_townUnit);
		Existing.Remove(_townUnit);
		if (_townUnit != null) {
			Respawn();
		}
	}

	TownUnit Spawn(TownUnit _prefab) {
		SpawnPool pool;

		if (!PoolManager.Pools.TryGetValue("Mobs", out pool)) {
			pool = PoolManager.Pools.Create("Mobs");
		}

		PrefabPool prefabPool;
		if (!pool.prefabPools.TryGetValue(_prefab.name, out prefabPool)) {
			prefabPool = new PrefabPool(_prefab.transform);
			prefabPool.preloadAmount = 1;
			pool.CreatePrefabPool(prefabPool);
		}

		var obj = prefabPool.SpawnInstance(Vector3.zero, Quaternion.identity);
		var mineral = obj.GetComponent<TownUnit>();

		mineral.InitManual();

		return mineral;
	}

	void Despawn(Unit _instance) {
		// Unsubscribing first keeps a pooled instance that is reused by a later spawn from
		// carrying two OnStop handlers.
		_instance.OnStop -= OnStop;
		if (PoolManager.Pools.ContainsKey("Mobs")) {
			PoolManager.Pools["Mobs"].Despawn(_instance.transform);
		}
		else {
			Destroy(_instance.gameObject);
		}
	}

	[System.Serializable]
	class CarLevelSettings {
		public int Level;
		public int MaxUnits;

		public CarLevelSettings(int _level, int _maxUnits) {
			Level = _level;
			MaxUnits = _maxUnits;
		}
	}
}
