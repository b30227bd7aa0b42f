using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using UnityEngine;

/// <summary>
/// The map's clickers: things a tap rewards. Entity clickers (EntityClicker) belong to a group of
/// groups by their entry and come back (become active) a group's Cooldown after a tap. Prefab
/// clickers (ClickerObject) of the temps groups appear in the ClickerAreas below this object,
/// one more every SpawnInterval seconds while an area has room. Every tap is reported through
/// OnClicked, which hands out the drops.
/// </summary>
public class ClickerManager : MonoBehaviour {
    public enum EClickMode {
        /// <summary>
        /// The clicker gives its own item.
        /// </summary>
        none,
        /// <summary>
        /// The clicker gives what its "group_postfix" drop list says.
        /// </summary>
        drop,
    }

    /// <summary>
    /// One kind of clicker of a group: its item or prefab (Object), the key of its own drop list
    /// (Postfix) and what a tap gives (ObjectMode).
    /// </summary>
    [Serializable]
    public class ClickerObjectInfo {
        public UnityEngine.Object Object;
        public string Postfix;
        public EClickMode ObjectMode;
    }

    [Serializable]
    public class ClickerGroup {
        public int index;
        public string Name;
        public List<ClickerObjectInfo> Clickers = new List<ClickerObjectInfo>();
        /// <summary>
        /// Seconds before a tapped clicker of the group is back.
        /// </summary>
        public float Cooldown = 60f;

        public int Index {
            get { return index; }
        }
    }

    /// <summary>
    /// A group of prefab clickers, at most MaxCount of them on the map at once (any number when
    /// negative).
    /// </summary>
    [Serializable]
    public class PrefabGroup : ClickerGroup {
        public int MaxCount = 5;
        [NonSerialized] public int Usages;

        public int AvailableCount {
            get { return MaxCount < 0 ? int.MaxValue : MaxCount - Usages; }
        }
    }

    public static ClickerManager Instance;

    /// <summary>
    /// A tap on a clicker: its group (null when it has none), its info and its object. All
    /// handlers are called.
    /// </summary>
    public static event Func<ClickerGroup, object, GameObject, bool> OnClicked;

    public List<ClickerGroup> groups = new List<ClickerGroup>();
    public List<PrefabGroup> temps = new List<PrefabGroup>();
    /// <summary>
    /// The prefab spawned for clickers whose Object is an item.
    /// </summary>
    public ClickerObject DefaultObject;
    /// <summary>
    /// Seconds between two prefab clickers appearing.
    /// </summary>
    public float SpawnInterval = 30f;

    [SerializeField, HideInInspector] private int lastId;

    private readonly Dictionary<ushort, long> tappedAt = new Dictionary<ushort, long>();
    private readonly List<ClickerObject> spawned = new List<ClickerObject>();
    private float nextSpawn;
    private float nextCheck;

    private void Awake() {
        Instance = this;
        Player.OnBeforeLoad += OnBeforeLoad;
    }

    private void OnDestroy() {
        Player.OnBeforeLoad -= OnBeforeLoad;
        if (Instance == this) {
            Instance = null;
        }
    }

    private void OnBeforeLoad(Player _player, bool _isFirst) {
        tappedAt.Clear();
        foreach (var area in GetComponentsInChildren<ClickerArea>(true)) {
            area.Clear();
        }
    }

    private void Update() {
        float now = Time.time;
        if (now < nextCheck) {
            return;
        }
        nextCheck = now + 1f;

        var player = Player.Active;
        if (player == null || !player.Loaded || !player.IsCurrent()) {
            return;
        }
        ReactivateEntities(player);
        if (now >= nextSpawn) {
            nextSpawn = now + SpawnInterval;
            foreach (var area in GetComponentsInChildren<ClickerArea>()) {
                area.Activate(true);
            }
        }
    }

    /// <summary>
    /// Entity clickers come back once their group's cooldown after the last tap is over.
    /// </summary>
    private void ReactivateEntities(Player _player) {
        long now = Clocks.time;
        foreach (var clicker in _player.Entities.GetEntities<EntityClicker>()) {
            if (clicker.IsActive || !clicker.IsAvailable) {
                continue;
            }
            long tapped;
            if (tappedAt.TryGetValue(clicker.ID, out tapped)) {
                var group = GroupOf(clicker.EntityData);
                float cooldown = group == null ? 0f : group.Cooldown;
                if (now < tapped + (long)cooldown) {
                    continue;
                }
            }
            clicker.IsActive = true;
        }
    }

    #region Taps

    /// <summary>
    /// A tap on an entity clicker: reports it and starts its cooldown. True when the clicker was
    /// used up.
    /// </summary>
    public bool DoClick(EntityClicker _clicker) {
        var group = GroupOf(_clicker.EntityData);
        var info = group == null ? null : group.Clickers.Find(c => c.Object == _clicker.EntityData);
        Report(group, info, _clicker.ViewGameObject);
        tappedAt[_clicker.ID] = Clocks.time;
        return true;
    }

    /// <summary>
    /// A tap on a prefab clicker: reports it; the clicker then vanishes.
    /// </summary>
    internal void DoClick(ClickerObject _clicker, PrefabGroup _group, ClickerObjectInfo _info) {
        Report(_group, _info, _clicker.gameObject);
    }

    private static void Report(ClickerGroup _group, ClickerObjectInfo _info, GameObject _object) {
        if (OnClicked == null) {
            return;
        }
        foreach (Func<ClickerGroup, object, GameObject, bool> handler in OnClicked.GetInvocationList()) {
            handler(_group, _info, _object);
        }
    }

    internal void Register(ClickerObject _clicker) {
        spawned.AddOnce(_clicker);
    }

    internal void Unregister(ClickerObject _clicker) {
        spawned.Remove(_clicker);
    }

    #endregion

    #region Lookups

    /// <summary>
    /// A new area id.
    /// </summary>
    public int GetNextId() {
        return ++lastId;
    }

    /// <summary>
    /// The group of that index and type (prefab groups first), or null.
    /// </summary>
    public T FindGroup<T>(int _index) where T : ClickerGroup {
        foreach (var group in temps) {
            if (group.Index == _index && group is T) {
                return (T)(ClickerGroup)group;
            }
        }
        foreach (var group in groups) {
            if (group.Index == _index && group is T) {
                return (T)group;
            }
        }
        return null;
    }

    private ClickerGroup GroupOf(EntityData _entity) {
        return groups.Find(g => g.Clickers.Find(c => c.Object == _entity) != null);
    }

    /// <summary>
    /// Indexes of the groups whose clickers give the item, as their own item or in their drops.
    /// </summary>
    public int[] GetProducer(int _itemId) {
        var result = new List<int>();
        foreach (var group in AllGroups()) {
            bool gives = group.Clickers.Find(c => c.Object is ItemData && ((ItemData)c.Object).id == _itemId) != null;
            if (!gives && ToolsDropper.Instance != null) {
                var drops = ToolsDropper.GetAllDropItems(group.Index);
                if (drops != null) {
                    foreach (var item in drops) {
                        if (item != null && item.id == _itemId) {
                            gives = true;
                            break;
                        }
                    }
                }
            }
            if (gives) {
                result.AddOnce(group.Index);
            }
        }
        return result.ToArray();
    }

    /// <summary>
    /// The clickers of the listed groups that are out on the map (_active) or waiting to come
    /// back.
    /// </summary>
    public List<GameObject> GetGroupEntities(List<int> _groups, bool _active) {
        var result = new List<GameObject>();
        var player = Player.Current;
        if (player != null) {
            foreach (var clicker in player.Entities.GetEntities<EntityClicker>()) {
                var group = GroupOf(clicker.EntityData);
                if (group == null || !_groups.Contains(group.Index) || clicker.IsActive != _active || clicker.ViewGameObject == null) {
                    continue;
                }
                result.Add(clicker.ViewGameObject);
            }
        }
        if (_active) {
            foreach (var clicker in spawned) {
                if (clicker != null && clicker.Group != null && _groups.Contains(clicker.Group.Index)) {
                    result.Add(clicker.gameObject);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Tells how long until the group's clickers appear again.
    /// </summary>
    public IEnumerator ShowAppearTimer(PrefabGroup _group) {
        float seconds = Mathf.Max(0f, nextSpawn - Time.time);
        string name = _group == null ? string.Empty : _group.Name;
        SoaringText.instance.Init(Language.Get("clicker_appear", name, Clocks.SecToTime((long)seconds)));
        yield break;
    }

    private IEnumerable<ClickerGroup> AllGroups() {
        foreach (var group in temps) {
            yield return group;
        }
        foreach (var group in groups) {
            yield return group;
        }
    }

    #endregion
}
