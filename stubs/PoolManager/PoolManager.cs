// Stand-in for Path-o-logical's PoolManager (PathologicalGames pooling library), in the global namespace where the
// game's files use it: PoolManager.Pools holds the SpawnPools alive now, by pool name.
using System.Collections.Generic;
using UnityEngine;

public static class PoolManager {
    public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
}

/// <summary>The pools by name. A pool whose object has been destroyed is gone from it.</summary>
public class SpawnPoolsDict {
    readonly Dictionary<string, SpawnPool> pools = new Dictionary<string, SpawnPool>();

    /// <summary>A new, empty pool on a new object named poolName + "Pool".</summary>
    public SpawnPool Create(string poolName) {
        var pool = new GameObject(poolName + "Pool").AddComponent<SpawnPool>();
        pool.poolName = poolName;
        Add(pool);
        return pool;
    }

    public bool TryGetValue(string poolName, out SpawnPool pool) {
        if (pools.TryGetValue(poolName, out pool)) {
            if (pool != null)
                return true;
            pools.Remove(poolName);
        }
        pool = null;
        return false;
    }

    public bool ContainsKey(string poolName) {
        SpawnPool pool;
        return TryGetValue(poolName, out pool);
    }

    public SpawnPool this[string poolName] {
        get {
            SpawnPool pool;
            if (!TryGetValue(poolName, out pool))
                throw new KeyNotFoundException("No SpawnPool named " + poolName);
            return pool;
        }
    }

    internal void Add(SpawnPool pool) {
        pools[pool.poolName] = pool;
    }

    internal void Remove(SpawnPool pool) {
        SpawnPool known;
        if (pools.TryGetValue(pool.poolName, out known) && ReferenceEquals(known, pool))
            pools.Remove(pool.poolName);
    }
}
