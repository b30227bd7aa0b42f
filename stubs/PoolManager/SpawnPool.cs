// Stand-in for Path-o-logical's SpawnPool (PathologicalGames pooling library): a pool of instances per prefab. Spawn
// reuses a despawned instance (else instantiates one), places and activates it; Despawn deactivates it and keeps it
// for reuse. The pool registers under poolName (default: its object's name without "(Clone)" and a trailing "Pool") when it
// wakes; perPrefabPoolOptions are the prefab pools a pool set up in an asset starts with.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpawnPool : MonoBehaviour {
    public string poolName = "";
    /// <summary>When false, spawned and despawned instances are parented under the pool's object.</summary>
    public bool dontReparent = false;
    public List<PrefabPool> perPrefabPoolOptions = new List<PrefabPool>();

    /// <summary>The prefab pools by prefab name.</summary>
    [NonSerialized]
    public Dictionary<string, PrefabPool> prefabPools = new Dictionary<string, PrefabPool>();

    void Awake() {
        if (string.IsNullOrEmpty(poolName)) {
            poolName = gameObject.name.Replace("(Clone)", "");
            if (poolName.EndsWith("Pool"))
                poolName = poolName.Substring(0, poolName.Length - "Pool".Length);
        }
        PoolManager.Pools.Add(this);
        if (perPrefabPoolOptions != null) {
            foreach (var prefabPool in perPrefabPoolOptions)
                CreatePrefabPool(prefabPool);
        }
    }

    void OnDestroy() {
        PoolManager.Pools.Remove(this);
    }

    /// <summary>Adds a prefab pool (keyed by its prefab's name) and preloads its instances.</summary>
    public void CreatePrefabPool(PrefabPool prefabPool) {
        var key = prefabPool.prefab.name;
        if (prefabPools.ContainsKey(key))
            throw new ArgumentException("SpawnPool " + poolName + " already has a prefab pool for " + key);
        prefabPool.spawnPool = this;
        prefabPools.Add(key, prefabPool);
        prefabPool.Preload();
    }

    /// <summary>An instance of prefab at pos and rot; a prefab without a prefab pool gets one.</summary>
    public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot) {
        PrefabPool prefabPool;
        if (!prefabPools.TryGetValue(prefab.name, out prefabPool)) {
            prefabPool = new PrefabPool(prefab);
            CreatePrefabPool(prefabPool);
        }
        return prefabPool.SpawnInstance(pos, rot);
    }

    /// <summary>An instance of the prefab pool of that prefab name, at the prefab's own position and rotation.</summary>
    public Transform Spawn(string prefabName) {
        PrefabPool prefabPool;
        if (!prefabPools.TryGetValue(prefabName, out prefabPool))
            throw new KeyNotFoundException("SpawnPool " + poolName + " has no prefab pool for " + prefabName);
        return prefabPool.SpawnInstance(prefabPool.prefab.position, prefabPool.prefab.rotation);
    }

    public void Despawn(Transform instance) {
        Despawn(instance, dontReparent ? instance.parent : transform);
    }

    /// <summary>Deactivates the instance and moves it under parent, ready for reuse.</summary>
    public void Despawn(Transform instance, Transform parent) {
        var prefabPool = Owner(instance);
        if (prefabPool == null) {
            Debug.LogWarning("SpawnPool " + poolName + ": " + instance.name + " was not spawned by this pool");
            return;
        }
        prefabPool.DespawnInstance(instance);
        instance.SetParent(parent);
    }

    /// <summary>Despawns the instance after that many seconds, unless it was despawned meanwhile.</summary>
    public void Despawn(Transform instance, float seconds) {
        StartCoroutine(DespawnLater(instance, seconds));
    }

    IEnumerator DespawnLater(Transform instance, float seconds) {
        yield return new WaitForSeconds(seconds);
        var prefabPool = Owner(instance);
        if (prefabPool != null && prefabPool.IsSpawned(instance))
            Despawn(instance);
    }

    PrefabPool Owner(Transform instance) {
        foreach (var prefabPool in prefabPools.Values) {
            if (prefabPool.Holds(instance))
                return prefabPool;
        }
        return null;
    }
}
