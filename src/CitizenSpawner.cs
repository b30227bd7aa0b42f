/*
 * Spawns citizen mobs up to a level-based cap, picking kinds whose level, quest and building
 * requirements the player meets. After each load and level-up, MobSpawnRoutine filters the forced
 * and regular kind lists, then calls CreateMob a few seconds apart. It prefers forced kinds while
 * any stay eligible. Each created entity is tracked both in existing and in its kind's list.
 * CleanupMobs destroys them all before a new load or when IsEnabled is turned off.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK.Entities;
using Pathfinding;
using Mimenia.SDK;
using Mimenia.SDK.Road;
using Random = UnityEngine.Random;
using Path = Mimenia.SDK.Road.Path;


public class CitizenSpawner : MonoBehaviour {
	#region classes

	[Tooltip("Максимальное число мобов на карте")]
	public int MaxMobs = 10;

	[SerializeField]
	private MobKind[] forcedMobs = new MobKind[0];

	[Tooltip("Через каждые N уровней увеличивать макс число мобов на один.")]
	public int IncreaseByOnePerLevels = 7;

	[SerializeField]
	private MobKind[] mobs = new MobKind[0];

	[Serializable]
	class MobKind {
		[Tooltip("Тип моба")]
		[DatabaseEntryFilter("Customer")]
		public EntityData Entity;

		[System.NonSerialized]
		public List<EntityBase> Existing;

		[Tooltip("Уровень игрока, необходимый чтобы данный тип мобов начал появляться")]
		public int Level = 1;

		[Tooltip("Максимальное число мобов данного типа на карте.")]
		public int MaxCount = 3;

		[Tooltip("Здания, которые игрок должен иметь на карте прежде чем данный тип мобов появится. Должны быть ВСЕ хотя бы по одному.")]
		public EntityData[] PlayerGot = new EntityData[0];

		[Tooltip("Квесты, которые необходимо завершить, чтобы данный тип мобов начал появляться")]
		public QuestData[] NeededQuests;
	}

	#endregion

	/// <summary>
	/// Adds one mob per IncreaseByOnePerLevels levels using integer division, so that value must be
	/// non-zero: for example, 10 + 15 / 7 gives 12.
	/// </summary>
	public int MaxMobsFinal(Player _player) {
		return MaxMobs + _player.level / IncreaseByOnePerLevels;
	}

	public static CitizenSpawner Instance;

	private List<EntityBase> existing = new List<EntityBase>();
	private Coroutine loading;

	private bool isEnabled = true;

	public bool IsEnabled {
		get { return isEnabled; }
		set {
			if (isEnabled == value) return;
			isEnabled = value;
			if (!isEnabled) {
				this.StopAllCoroutines();
				CleanupMobs();
			}
			else {
				DoSpawn(Player.Active);
			}
		}
	}

	void Awake() {
		Instance = this;
		Player.OnAfterLoaded += (_player, _b) => {
			existing = new List<EntityBase>(MaxMobsFinal(_player) + 1);
			DoSpawn(_player);
		};
		Player.OnLevelUp += DoSpawn;
		Player.OnBeforeLoad += (_player, _b) => { CleanupMobs(); };
	}

	void CleanupMobs() {
		if (loading != null) {
			StopCoroutine(loading);
			loading = null;
		}

		foreach (var mob in forcedMobs) {
			mob.Existing?.Clear();
		}

		foreach (var mob in mobs) {
			mob.Existing?.Clear();
		}

		// Every spawned entity is tracked in existing, so all of them are removed here.
		foreach (var entity in existing) {
			entity.Destroy(false, true);
		}
		existing.Clear();
	}

	void CreateMob(IList<MobKind> _kinds, Player _player) {
		var mob = _kinds.GetRandom();
		if (mob == null) return;
		// Per-kind lists grow only here and are emptied only in CleanupMobs, so MaxCount limits
		// each kind since the last cleanup.
		if (mob.Existing != null && mob.Existing.Count >= mob.MaxCount) return;
		var totalPoints = Path.Instance.Points.Count + TheRoad.Instance.Points.Count;
		Vector3 position;
		if (totalPoints > 0) {
			// Weighs path points against half the road points: 10 path and 20 road points give 10
			// / 20 = 0.5. With no path points, the road branch is always taken.
			var percentInPath = Path.Instance.Points.Count / (Path.Instance.Points.Count + TheRoad.Instance.Points.Count * .5f);
			if (UnityEngine.Random.value < percentInPath) {
				position = Path.Instance.Points.Values.ToArray().GetRandom().PointToWorld3D;
			} else {
				// Takes a random point on the border of an unlocked area, then moves it to a
				// random Tag 2 node of the nearest road if that road has one.
				position = AreaManager.instance.AreasUnlocked.GetRandom().ZoneBorder.GetRandomPoint(true);
				var road = TheRoad.GetNearestRoad(position);
				if (road != null) {
					var possiblePoints = road.GetPointNodes().FindAll(t => t.Tag == 2);
					var grid = possiblePoints.GetRandom();
					position = grid == null ? position : (Vector3)grid.position;
				}
			}
		}
		else {
			position = AreaManager.instance.AreasUnlocked.GetRandom().ZoneBorder.GetRandomPoint(true);
		}

		var e = EntityBase.Create(mob.Entity, position, null, _player.Entities);
		existing.Add(e);
		if (mob.Existing == null) {
			mob.Existing = new List<EntityBase>(mob.MaxCount);
		}

		mob.Existing.Add(e);
		// Dropping a full kind from the filtered list stops later picks in the same routine from
		// choosing it.
		if (mob.Existing.Count >= mob.MaxCount) {
			_kinds.Remove(mob);
		}
	}

	void DoSpawn(Player _player) {
		if (!isEnabled) return;
		if (loading != null) {
			StopCoroutine(loading);
		}

		loading = StartCoroutine(MobSpawnRoutine(_player));
	}

	IEnumerator MobSpawnRoutine(Player _player) {
		var filteredForced = FilterMobs(_player, forcedMobs);
		yield return new WaitForSeconds(1f);
		var filteredMobs = FilterMobs(_player, mobs);
		yield return new WaitForSeconds(1f);
		// The loop runs count + 1 times, one try per missing citizen. A cap of 12 with 9 citizens
		// gives count 2 and three tries; at or above the cap, nothing spawns.
		var count = MaxMobsFinal(_player) - 1 - _player.Entities.GetEntities<EntityCitizen>().Count;
		for (; count >= 0; count--) {
			CreateMob(filteredForced.Count > 0 ? filteredForced : filteredMobs, _player);
			yield return new WaitForSeconds(Random.Range(1f, 4f));
		}

		loading = null;
	}

	/// <summary>
	/// Keeps the kinds that the player's level reaches, whose NeededQuests are all complete and
	/// whose PlayerGot entities each exist at least once; empty arrays pass.
	/// </summary>
	private static List<MobKind> FilterMobs(Player _player, MobKind[] _list) {
		var result = new List<MobKind>(_list.Length);
		foreach (var mob in _list) {
			if (_player.level < mob.Level) {
				continue;
			}

			var quest = true;
			foreach (var neededQuest in mob.NeededQuests) {
				if (!_player.Quests.IsComplete(neededQuest)) {
					quest = false;
					break;
				}
			}

			if (!quest) continue;

			var n = true;
			foreach (var playerEntity in mob.PlayerGot) {
				if (_player.Entities.GetEntities(playerEntity).Count == 0) {
					n = false;
				}

				if (!n) break;
			}

			if (n) {
				result.Add(mob);
			}
		}

		return result;
	}
}
