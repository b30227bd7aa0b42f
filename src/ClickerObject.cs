using UnityEngine;

/// <summary>
/// A prefab clicker out on the map, spawned from the "clickers" pool into a ClickerArea. A tap
/// reports it to the ClickerManager, and it vanishes in a puff.
/// </summary>
public class ClickerObject : ClickerObjectBase, IClickable {
    private ClickerArea area;

    public ClickerManager.PrefabGroup Group { get; private set; }
    public ClickerManager.ClickerObjectInfo Info { get; private set; }
    /// <summary>
    /// The part of the map the clicker appeared in.
    /// </summary>
    public Bounds Bounds { get; private set; }

    public void Init(ClickerManager.PrefabGroup _group, ClickerManager.ClickerObjectInfo _info, ClickerArea _area, Bounds _bounds) {
        Group = _group;
        Info = _info;
        area = _area;
        Bounds = _bounds;
        if (ClickerManager.Instance != null) {
            ClickerManager.Instance.Register(this);
        }
    }

    public void OnTap() {
        if (!enabled || Group == null) {
            return;
        }
        if (ClickerManager.Instance != null) {
            ClickerManager.Instance.DoClick(this, Group, Info);
        }
        PlayPuff(transform.position, "Puff");
        Despawn();
    }

    /// <summary>
    /// Leaves the map: frees its place in the area and the group, and goes back to the pool.
    /// </summary>
    public void Despawn() {
        if (ClickerManager.Instance != null) {
            ClickerManager.Instance.Unregister(this);
        }
        if (area != null) {
            area.Deactivate(this);
            area = null;
        }
        if (Group != null) {
            Group.Usages = Mathf.Max(0, Group.Usages - 1);
            Group = null;
        }
        SpawnPool pool;
        if (PoolManager.Pools.TryGetValue("clickers", out pool) && pool != null) {
            pool.Despawn(transform);
        }
        else {
            Destroy(gameObject);
        }
    }
}
