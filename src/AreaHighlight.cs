/*
 * Shows a highlight mesh over an area's grid nodes and keeps a small cache of built meshes keyed
 * by area index. ShowHighlight reuses a cached mesh through SwitchMeshes, or asks the base class
 * to build one through ApplySoft. When the base reports the result to MeshCalculated, the mesh is
 * cached under currentlyApplied's index, and the oldest entries are evicted past five. areaMeshes
 * holds insertion order for eviction, while areaMeshesSorted indexes the same meshes by area id,
 * so the two must change together. A true OnGlobalUnlocked drops that area's mesh, and mesh swaps
 * can fade the new mesh in and the old one out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;

public class AreaHighlight : TiledAreaBase {

    public static AreaHighlight instance;

    Mesh[] areaMeshesSorted;
    List<Mesh> areaMeshes;
    Area currentlyApplied;

    const int cacheSize = 5;

    protected override void Awake() {

        base.Awake();
        instance = this;
        Area.OnGlobalUnlocked += ClearCache;

        Init();
    }

    public void Init() {
        if(areaMeshes != null)
            return;
        // The array is sized MaxID + 1 so that every area index from 0 to MaxID is a valid slot;
        // the early return keeps repeated Init calls from discarding the cache.
        areaMeshesSorted = new Mesh[AreaManager.instance.MaxID + 1];
        areaMeshes = new List<Mesh>(areaMeshesSorted.Length);
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        instance = null;
        Area.OnGlobalUnlocked -= ClearCache;
        // Destroys every cached mesh, because the cache owns the meshes it holds.
        foreach (var m in areaMeshes) {
            TiledGrid.DestroyObject(m);
        }
        areaMeshes.Clear();
    }

    void ClearCache(Area _area, bool _b) {
        // Only a true flag from the unlock event invalidates that area's cached mesh.
        if(_b)
            ClearCache(_area.Index);
    }

    void ClearCache(int _areaIndex) {
        var mesh = areaMeshesSorted.Get(_areaIndex, null);
        if(mesh != null) {
            Debug.Log("Cleared cache: " + mesh);
            TiledGrid.DestroyObject(mesh);
            areaMeshesSorted[_areaIndex] = null;
            areaMeshes.Remove(mesh);
        }
    }

    void ClearCache(Mesh _mesh) {
        if (_mesh == null)
            return;
        Debug.Log("Cleared cache: " + _mesh);
        TiledGrid.DestroyObject(_mesh);
        // The mesh is destroyed even when it is not in the list; the array slot is searched only
        // after the list removal succeeds.
        if(areaMeshes.Remove(_mesh)) {
            var ind = areaMeshesSorted.IndexOf(_mesh);
            if (ind >= 0)
                areaMeshesSorted[ind] = null;
        }
    }

    public void ShowHighlight(Area _area) {
        if(_area == null) {
            HideHighlight();
            return;
        }
        var mesh = areaMeshesSorted.Get(_area.Index, null);
        if(mesh != null) {
            // On a cache hit currentlyApplied is cleared so that a later MeshCalculated will not
            // cache a mesh under this area, and coroutines on this component are stopped before
            // the switch.
            currentlyApplied = null;
            StopAllCoroutines();
            SwitchMeshes(mesh);
        }
        else {
            // On a cache miss the area is remembered so that MeshCalculated can cache the mesh the
            // base builds.
            currentlyApplied = _area;
            ApplySoft(_area.Nodes);
        }
    }


    public void ShowHighlight(List<GridNode> _nodes) {
        if (_nodes == null)
            return;
        // Highlights built from a raw node list are never cached, because currentlyApplied stays
        // null.
        currentlyApplied = null;
        ApplySoft(_nodes);
    }

    protected override void MeshCalculated(Mesh _mesh) {
        if (currentlyApplied != null) {
            _mesh.name = currentlyApplied.name + "_mesh";
            Debug.Log("Cached mesh: " + _mesh.name);
            areaMeshes.Add(_mesh);
            areaMeshesSorted[currentlyApplied.Index] = _mesh;
            // The oldest mesh goes first: adding a sixth mesh when cacheSize is 5 evicts
            // areaMeshes[0].
            while (areaMeshes.Count > cacheSize) {
                ClearCache(areaMeshes[0]);
            }

            currentlyApplied = null;
        }
    }

    public void HideHighlight() {
        SwitchMeshes(null);
    }

    protected override void SwitchMeshes(Mesh _meshNew, Mesh _meshPrevious) {
        // The new mesh is shown at once; the fade-in runs only in play mode with animation
        // enabled.
        Filter.sharedMesh = _meshNew;

        if(_meshNew != null && DoAnimate && Application.isPlaying) {
            StopAllCoroutines();
            StartCoroutine(ShowMeshRoutine());
        }

        if(_meshPrevious == null)
            return;

        if(DoAnimate && Application.isPlaying) {
            // The previous mesh fades out on a separate copy of the prefab, so this filter can
            // already show the new mesh.
            var obj = GameObject.Instantiate(HighlightPrefab);
            obj.transform.SetParent(transform, true);
            obj.transform.position = transform.position;
            obj.SetActive(true);
            obj.GetComponent<MonoBase>().StartCoroutine(HideMeshRoutine(obj, _meshPrevious));
        } else {
            // Without animation, an uncached previous mesh is destroyed at once, and a cached one
            // is kept.
            if (!areaMeshes.Contains(_meshPrevious))
                TiledGrid.DestroyObject(_meshPrevious);
        }
    }

    IEnumerator ShowMeshRoutine() {
        var itemRender = GetComponent<MeshRenderer>();
        var a = 0f;
        while (a < 1f) {
            itemRender.material.color = new Color(1, 1, 1, a);
            // At a rate of 8 per second the fade lasts about 1/8 s, about 8 frames at 60 fps.
            a += Time.deltaTime * 8;
            yield return null;
        }
        // Alpha is set to exactly 1 at the end, because the last value set inside the loop was
        // below 1.
        itemRender.material.color = new Color(1, 1, 1, 1);
    }

    IEnumerator HideMeshRoutine(GameObject _obj, Mesh _mesh) {
        if(_mesh == null) {
            TiledGrid.DestroyObject(_obj);
            yield break;
        }

        _obj.GetComponent<MeshFilter>().sharedMesh = _mesh;
        var itemRender =  _obj.GetComponent<MeshRenderer>();

        var a = 0f;
        while (a < 1f) {
            itemRender.material.color = new Color(1, 1, 1, 1 - a);
            // At a rate of 3 per second the fade-out lasts about a third of a second.
            a += Time.deltaTime * 3;
            yield return null;
        }
        // The cache is checked after the fade, so a mesh cached at that point survives and only
        // the temporary object is destroyed.
        if(!areaMeshes.Contains(_mesh))
            TiledGrid.DestroyObject(_mesh);
        TiledGrid.DestroyObject(_obj);
    }

}
