/*
 * Spawns pooled clicker objects at random points inside bounds picked per clicker group, and keeps
 * the group setup across Unity serialization. Activate flattens every group's clickers into one
 * list of group–clicker pairs, then spawns either one random pair at once or one pair per frame in
 * a coroutine until MaxCount objects exist. Each spawn asks its group for bounds: a fixed collider
 * if one is set, or else a random unlocked, non-frozen area other than the group's disabled one.
 * On save, OnBeforeSerialize turns Groups into Savedata records holding only indexes and optional
 * bounds; OnAfterDeserialize rebuilds Groups from them, and each group finds its prefab group
 * again by index when first read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Candlelight;
using Mimenia;
using Mimenia.SDK;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// Area to generate clickers.
/// WARNING: Serialzation!
/// </summary>
[ExecuteInEditMode]
public class ClickerArea : MonoBehaviour, ISerializationCallbackReceiver
{
    [Serializable]
    private struct Savedata
    {
        public int GroupIndex;
        public Bounds Collider;
        public int DisabledArea;
        public bool GotDisabledArea, GotCollider;

        /// <summary>
        /// Record for a group that exists: GotDisabledArea is set to true even when the area is -1,
        /// and GotCollider follows whether bounds were passed.
        /// </summary>
        public Savedata(
            int _groupIndex,
            Bounds? _collider,
            int area
        )
        {
            GroupIndex = _groupIndex;
            GotCollider = _collider.HasValue;
            GotDisabledArea = true;

            Collider = _collider ?? default(Bounds);
            DisabledArea = area;
        }

        public Savedata(ClickerGroup _group)
        {
            // A null group is stored as index -1 with both flags false, so on load it becomes a
            // group with no collider and no disabled area.
            if (_group == null)
            {
                GroupIndex = -1;
                Collider = default(Bounds);
                DisabledArea = -1;
                GotCollider = false;
                GotDisabledArea = false;
                return;
            }

            GroupIndex = _group.GroupIndex;
            var col = _group.Collider;

            if (col.HasValue)
            {
                Collider = _group.Collider.Value;
                DisabledArea = _group.DisabledArea;
                GotCollider = true;
                GotDisabledArea = true;
                return;
            }

            DisabledArea = _group.DisabledArea;
            Collider = default(Bounds);
            GotCollider = false;
            GotDisabledArea = true;
        }
    }

    /// <summary>
    /// Keeps only the prefab group's index as state; the PrefabGroup object is looked up through
    /// the owning area's manager and cached.
    /// </summary>
    public class ClickerGroup
    {
        [SerializeField] private ClickerArea owner;

        private ClickerManager.PrefabGroup cached;
        public Bounds? Collider;
        public int DisabledArea = -1;
        [SerializeField] private int groupIndex = -1;

        public ClickerGroup(ClickerArea _owner)
        {
            owner = _owner;
            Group = null;
            Collider = null;
            DisabledArea = -1;
        }

        public ClickerGroup(ClickerArea _owner, int _index, Bounds? _cldr, int disabedArea)
        {
            owner = _owner;
            groupIndex = _index;
            Collider = _cldr;
            DisabledArea = disabedArea;
        }

        public ClickerGroup(ClickerArea _owner, ClickerManager.PrefabGroup _group, Bounds? _cldr, int disabedArea)
        {
            owner = _owner;
            Group = _group;
            Collider = _cldr;
            DisabledArea = disabedArea;
        }

        public ClickerManager.PrefabGroup Group
        {
            get
            {
                // Found lazily, so a group rebuilt from save data with only an index still
                // resolves once the manager is reachable; with no owner it stays null.
                if (cached == null)
                    cached = owner == null ? null : owner.Owner.FindGroup<ClickerManager.PrefabGroup>(groupIndex);

                return cached;
            }
            set
            {
                var index = value == null ? -1 : value.Index;
                // Assigning a group with the same index keeps the cache; otherwise the cache is
                // cleared and refilled on the next read.
                if (index == groupIndex)
                {
                    return;
                }

                groupIndex = index;
                cached = null;
            }
        }

        public int GroupIndex
        {
            get { return groupIndex; }
        }

        /// <summary>
        /// Example: with no Collider and DisabledArea 2, an unlocked non-frozen area is picked at
        /// random from those whose Index is not 2, and its ZoneBorder is used.
        /// </summary>
        public Bounds GetCollider()
        {
            return Collider ??
                   AreaManager.instance.AreasUnlocked.FindAll(x =>
                       x.Mode != Area.AreaMode.Frozen && x.Index != DisabledArea).GetRandom().ZoneBorder;
        }
    }

    /// <summary>
    /// Extended info class.
    /// </summary>
    private class ParsedInfo
    {
        /// <summary>
        /// GroupInfo.
        /// </summary>
        public ClickerGroup Group;

        /// <summary>
        /// Clicker extended info class.
        /// </summary>
        public ClickerManager.ClickerObjectInfo Info;

        /// <summary>
        /// One entry per clicker of a group, so a random pick from the flattened list favours
        /// groups with more clickers.
        /// </summary>
        public ParsedInfo(ClickerGroup _group, ClickerManager.ClickerObjectInfo _info)
        {
            Group = _group;
            Info = _info;
        }
    }

    #region [PRIVATE FIELDS]

    /// <summary>
    /// Owner. Should be serialized.
    /// </summary>
    [SerializeField] [CanBeNull] private ClickerManager owner;

    /// <summary>
    /// Area's info.
    /// </summary>
    private List<ParsedInfo> info;

    /// <summary>
    /// Active spawned objects.
    /// </summary>
    private List<ClickerObject> objects;

    /// <summary>
    /// Activation coroutine, internal.
    /// </summary>
    private Coroutine activationRoutine;

    /// <summary>
    /// Groups indexes. Should be serialized.
    /// </summary>
    [SerializeField] [HideInInspector] private Savedata[] groupIndexes = new Savedata[0];

    /// <summary>
    /// Current area's index.
    /// </summary>
    [SerializeField] [PropertyBackingField("Index")]
    private int index = -1;

    #endregion

    #region [PUBLIC FIELDS]

    /// <summary>
    /// Maximum objects on area.
    /// </summary>
    [Tooltip("Максимальное число сгенерированных кликеров")] public int MaxCount = 5;

    [SerializeField] public List<ClickerGroup> Groups = new List<ClickerGroup>();

    #endregion

    /// <summary>
    /// ClickerManager, instantiates prefabs.
    /// </summary>
    public ClickerManager Owner
    {
        get { return owner; }
    }

    /// <summary>
    /// This area's identifier.
    /// </summary>
    public int Index
    {
        get
        {
            // An id is taken from the manager the first time it is read while unset;
            // OnBeforeSerialize reads it, so the id gets saved with the area.
            if (index == -1 && Owner != null)
            {
                index = Owner.GetNextId();
            }
            return index;
        }
    }

    /// <summary>
    /// Currently spawned count.
    /// </summary>
    public int Count
    {
        get { return objects == null ? 0 : objects.Count; }
    }

    /// <summary>
    /// Activate an area, using specified constraints.
    /// </summary>
    public void Activate(bool _onlyOne = false)
    {
        // With no groups nothing is built, so objects stays null and Count stays 0.
        if (Groups.Count == 0)
        {
            return;
        }

        // The pair list and the object list are built together on the first call only; later
        // changes to Groups do not reach info.
        if (info == null)
        {
            objects = new List<ClickerObject>(MaxCount);
            info = new List<ParsedInfo>(Groups.Count * 4);

            foreach (var group in Groups)
            {
                foreach (var o in group.Group.Clickers)
                {
                    info.Add(new ParsedInfo(group, o));
                }
            }
        }

        var count = objects.Count;
        if (count >= MaxCount)
        {
            return;
        }

        // Example: MaxCount 5 and 4 spawned leaves one free slot, so a single random pair is
        // spawned at once with no coroutine.
        if (_onlyOne || MaxCount - count == 1)
        {
            Activate(info.GetRandom());
            return;
        }

        // Shuffling varies which clickers spawn first; the routine stops once MaxCount is
        // reached.
        info.Shuffle();

        // A running spawn routine is stopped first so two routines never walk the shuffled list at
        // once.
        if (activationRoutine != null)
            StopCoroutine(activationRoutine);

        activationRoutine = StartCoroutine(activeRoutine());
    }

    private IEnumerator activeRoutine()
    {
        foreach (var pairInfo in info)
        {
            // The count is checked again before each spawn because objects can be added or removed
            // between frames.
            if (objects.Count >= MaxCount)
            {
                yield break;
            }

            Activate(pairInfo);
            yield return null;
        }
    }

    /// <summary>
    /// Activate in specified position.
    /// </summary>
    private void Activate(ParsedInfo _info)
    {
        // A group that reports nothing available is skipped, and no pooled object is taken.
        var availableCount = _info.Group.Group.AvailableCount;
        if (availableCount <= 0)
        {
            return;
        }

        // The prefab name comes from the clicker's own object when it is a ClickerObject,
        // otherwise from the manager's default.
        var obj =
                PoolManager.Pools["clickers"].Spawn(
                        _info.Info.Object is ClickerObject ? _info.Info.Object.name : Owner.DefaultObject.name)
                    .GetComponent<ClickerObject>();
        var transform = obj.transform;
        var area = _info.Group.GetCollider();

        transform.SetParent(this.transform);

        // Retry budget: a point within one unit of any spawned object costs one try; after four
        // such hits the fifth random point is kept even if it is close.
        var k = (sbyte) 4;
        bool countTooLittle;


        do
        {
            countTooLittle = false;
            transform.position = area.GetRandomPoint();

            if (k <= 0)
            {
                break;
            }

            foreach (var obj1 in objects)
            {
                if ((obj1.transform.position - transform.position).sqrMagnitude > 1f)
                {
                    continue;
                }

                countTooLittle = true;
                k--;
                break;
            }
        }
        while (countTooLittle);

        // The group's Usages grows by one for each spawn.
        obj.Init(_info.Group.Group, _info.Info, this, area);
        _info.Group.Group.Usages++;
        objects.Add(obj);
    }

    /// <summary>
    /// Deactivate clicker.
    /// </summary>
    public void Deactivate(ClickerObject _obj)
    {
        // Only drops the object from the list; it does not despawn it.
        objects.Remove(_obj);
    }

    /// <summary>
    /// Remove all objects.
    /// </summary>
    public void Clear()
    {
        if (objects == null)
        {
            return;
        }

        // Each object is despawned before the list is cleared, walking from the end.
        for (var i = objects.Count - 1; i >= 0; i--)
        {
            objects[i].Despawn();
        }

        objects.Clear();
    }

    public void OnBeforeSerialize()
    {
        index = Index;

        groupIndexes = new Savedata[Groups.Count];
        for (var i = 0; i < Groups.Count; i++)
        {
            var cell = Groups[i];
            groupIndexes[i] = new Savedata(cell);
        }
    }

    public void OnAfterDeserialize()
    {
        // Without a saved owner the group list is not rebuilt from the save data.
        if (owner == null)
        {
            return;
        }

        Groups = new List<ClickerGroup>(groupIndexes.Length);
        foreach (var savedata in groupIndexes)
        {
            // Cleared flags turn back into a null collider and a disabled area of -1, matching
            // what a group with no saved data holds.
            Groups.Add(new ClickerGroup(this, savedata.GroupIndex,
                savedata.GotCollider ? savedata.Collider : (Bounds?) null,
                savedata.GotDisabledArea ? savedata.DisabledArea : -1));
        }
    }
}
