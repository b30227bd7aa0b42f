using System;
using System.Collections.Generic;
using Mimenia;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using JetBrains.Annotations;
using Pathfinding;
using UnityEngine;

/// <summary>
/// Composes internal cache with clicker and all it's areas it can appear in.
/// </summary>
public class BuyableClickersManager : MonoBehaviour
{
    public static BuyableClickersManager Instance;

    /// <summary>
    /// Internal structure with cached areas bound to clicker.
    /// </summary>
    [Serializable]
    public class BuyableClickerSettings
    {
        /// <summary>
        /// Clicker to bind.
        /// </summary>
        public EntityData Clicker;

        /// <summary>
        /// All areas to consider this clicker.
        /// BoxColliders should be SLIGHTLY BIGGER then walkable nodes area, entity radii should be counted!
        /// </summary>
        public List<BoxCollider> Areas = new List<BoxCollider>();

        /// <summary>
        /// Calculated bounds.
        /// </summary>
        [NonSerialized] public List<Bounds> Bounds = new List<Bounds>();

        /// <summary>
        /// A* nodes of areas considering.
        /// </summary>
        [NonSerialized] public List<GraphNode> Nodes = new List<GraphNode>();
    }

    [SerializeField] private List<BuyableClickerSettings> clickerSettings = new List<BuyableClickerSettings>();

    /// <summary>
    /// Buyable clickers settings, by [id].
    /// </summary>
    private BuyableClickerSettings[] settingsCache;

    /// <summary>
    /// Bounding boxes of unlocked areas.
    /// </summary>
    private List<Bounds> unlockedAreas = new List<Bounds>();

    private void Awake()
    {
        Instance = this;
        // Indexed directly by entity id, so the array covers ids 0 through maxID.
        settingsCache = new BuyableClickerSettings[EntityDatabase.instance.maxID + 1];

        // parse areas of walkability and build internal cache
        for (var j = clickerSettings.Count - 1; j >= 0; j--)
        {
            var item = clickerSettings[j];
            foreach (var bx in item.Areas)
            {
                // The colliders only mark out the areas and are disabled so they take no part in
                // physics.
                bx.enabled = false;
                // Bounds centre is the collider centre offset by the transform position, ignoring
                // rotation and scale.
                var bounds = new Bounds(bx.center + bx.transform.position, bx.size); 
                item.Bounds.Add(bounds);
                // Nodes are collected once here; graph changes later are not reflected.
                item.Nodes.AddRange(
                        AstarPath.active.astarData.gridGraph.GetNodesInArea(bounds)
                );
            }

            // Clicker must be set on every entry; a later entry with the same id is overwritten by
            // an earlier one because the loop runs backwards.
            settingsCache[item.Clicker.id] = item;
        }

        // Unlocked area bounds are rebuilt on every area update and used for clickers with no
        // settings of their own.
        AreaManager.OnAreasApplied += RecreateColliderCache;
    }

    private void OnDestroy()
    {
        AreaManager.OnAreasApplied -= RecreateColliderCache;
    }

    private void RecreateColliderCache()
    {
        unlockedAreas.Clear();
        foreach (var area in AreaManager.instance.AreasUnlocked)
        {
            unlockedAreas.Add(area.ZoneBorder);
        }
    }

    /// <summary>
    /// Returns A* GraphNode's list where specified clicker allowed to appear, or null if wherever.
    /// </summary>
    public List<GraphNode> GetClickerNodes(EntityData _clicker)
    {
        // Ids outside the cache or with no settings fall back to "anywhere".
        var settings = _clicker != null && settingsCache.IsInRange(_clicker.id) ? settingsCache[_clicker.id] : null;

        return settings == null ? null : settings.Nodes;
    }

    /// <summary>
    /// Gets all allowed areas, or all unlocked areas if wherever accepted.
    /// </summary>
    [NotNull]
    public List<Bounds> GetClickerAreas(EntityData _clicker)
    {
        var settings = _clicker != null && settingsCache.IsInRange(_clicker.id) ? settingsCache[_clicker.id] : null;

        return settings == null ? unlockedAreas : settings.Bounds;
    }

    /// <summary>
    /// Gets one of allowed areas or whole world region.
    /// </summary>
    public Bounds GetClickerArea(EntityData _clicker)
    {
        // Throws or returns default if the list is empty, depending on GetRandom.
        return GetClickerAreas(_clicker).GetRandom();
    }

    /// <summary>
    /// Get the nearest uncolliding area, if specified position inside other unavailable areas.
    /// </summary>
    public Bounds GetNearestArea(EntityBase _entity)
    {
        var bounds = GetClickerAreas(_entity.EntityData);
        var pos = _entity.ViewObjectPosition;
        foreach (var bound in bounds)
        {
            // A position already inside any allowed area keeps that area.
            if (bound.Contains(pos))
            {
                return bound;
            }
        }

        Bounds? result = null;
        var distSqr = float.MaxValue;
        foreach (var bound in bounds)
        {
            // Otherwise the area whose centre is closest wins, not the one with the closest edge.
            float currentDist = (bound.center - pos).sqrMagnitude;
            if (currentDist < distSqr)
            {
                result = bound;
                distSqr = currentDist;
            }
        }

        // An empty area list yields a zero-sized Bounds at the origin.
        return result ?? default(Bounds);
    }
}
