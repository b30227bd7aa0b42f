// Stand-in for Path-o-logical's PrefabPool (PathologicalGames pooling library): the instances of one prefab in a
// SpawnPool, those in use (spawned) and those kept inactive for reuse (despawned).
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PrefabPool {
    public Transform prefab;
    /// <summary>How many inactive instances are made when the prefab pool is added to its SpawnPool.</summary>
    public int preloadAmount = 1;

    [NonSerialized] internal SpawnPool spawnPool;
    [NonSerialized] readonly List<Transform> spawned = new List<Transform>();
    [NonSerialized] readonly List<Transform> despawned = new List<Transform>();

    /// <summary>For the asset reader (a prefab pool listed in a SpawnPool's perPrefabPoolOptions).</summary>
    public PrefabPool() {
    }

    public PrefabPool(Transform prefab) {
        this.prefab = prefab;
    }

    /// <summary>An instance at pos and rot, active: a despawned one when there is one, else a new one.</summary>
    public Transform SpawnInstance(Vector3 pos, Quaternion rot) {
        despawned.RemoveAll(t => t == null);
        Transform instance;
        if (despawned.Count > 0) {
            instance = despawned[despawned.Count - 1];
            despawned.RemoveAt(despawned.Count - 1);
        } else {
            instance = NewInstance();
        }
        spawned.Add(instance);
        if (!spawnPool.dontReparent)
            instance.SetParent(spawnPool.transform);
        instance.position = pos;
        instance.rotation = rot;
        instance.gameObject.SetActive(true);
        return instance;
    }

    internal void Preload() {
        for (var i = despawned.Count + spawned.Count; i < preloadAmount; i++) {
            var instance = NewInstance();
            instance.gameObject.SetActive(false);
            instance.SetParent(spawnPool.transform);
            despawned.Add(instance);
        }
    }

    internal void DespawnInstance(Transform instance) {
        spawned.Remove(instance);
        if (!despawned.Contains(instance))
            despawned.Add(instance);
        instance.gameObject.SetActive(false);
    }

    internal bool IsSpawned(Transform instance) {
        return spawned.Contains(instance);
    }

    internal bool Holds(Transform instance) {
        return spawned.Contains(instance) || despawned.Contains(instance);
    }

    Transform NewInstance() {
        var instance = UnityEngine.Object.Instantiate(prefab.gameObject).transform;
        instance.name = prefab.name + (spawned.Count + despawned.Count + 1).ToString("000");
        return instance;
    }
}
