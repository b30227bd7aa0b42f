using System;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Road;
using UnityEngine;

/// <summary>
/// Pays for a road being laid from the shop: bought as a road entry, it puts the road (or, for an
/// entry whose "path" value is set, the footpath) into edit mode from the free cell nearest to the
/// centre of the view, and charges the pack price for each cell when the edit is confirmed.
/// </summary>
public class EntityRoadBuilder {
    private EntityRoadBuilder(EntityData _entity) {
        Entity = _entity;
        Pack = _entity.GetPack(Player.Current);
    }

    /// <summary>
    /// The road entry bought.
    /// </summary>
    public EntityData Entity { get; private set; }
    /// <summary>
    /// Its shop pack: the price of one cell.
    /// </summary>
    public EntityBuildData Pack { get; private set; }

    /// <summary>
    /// Hands the road its builder and starts editing it; null when there is no road to edit.
    /// </summary>
    public static EntityRoadBuilder CreateDraggable(EntityData _entity) {
        if (_entity == null) {
            return null;
        }
        bool isPath = FilterValues.GetValue(_entity, "path", false);
        RoadBase road = isPath ? (RoadBase)Path.Instance : TheRoad.Instance;
        if (road == null) {
            Debug.LogError("No road to build " + _entity.name);
            return null;
        }

        var builder = new EntityRoadBuilder(_entity);
        road.RoadBuilder = builder;

        Vector3 center = GameCamera.instance != null ? GameCamera.instance.GetPivot() : road.transform.position;
        RoadPoint start = FindFreeCell(road, center);
        if (start != null) {
            if (isPath) {
                Path.Instance.AddPoint(start);
            }
            else {
                TheRoad.Instance.AddPoint(start);
            }
        }
        return builder;
    }

    /// <summary>
    /// Pays the pack price for _count cells. True when paid at once; when the player must buy a
    /// shortfall first, false, and _onPaid or _onFail runs once that is settled.
    /// </summary>
    public bool TakeMoney(int _count, Action _onPaid, Action _onFail) {
        if (_count <= 0 || Pack == null || Pack.price <= 0 || Pack.itemType == null) {
            return true;
        }
        var price = new Item(Pack.itemType, Pack.price * _count);
        var items = Player.Current.Items;
        if (items.RemoveItem(price, null, StatisticTag.BUY)) {
            return true;
        }
        Payment.Pay(price, StatisticTag.BUY, () => _onPaid.Execute(), () => _onFail.Execute(), null);
        return false;
    }

    /// <summary>
    /// The road cell nearest to the point, out to 10 cells, that a road may take (a cell off the
    /// grid has no nodes and is not free); null when there is none.
    /// </summary>
    private static RoadPoint FindFreeCell(RoadBase _road, Vector3 _point) {
        float step = Mathf.Max(Mathf.Max(_road.CellWidth, _road.CellHeight), 1f);
        for (int r = 0; r <= 10; r++) {
            for (int dx = -r; dx <= r; dx++) {
                for (int dz = -r; dz <= r; dz++) {
                    if (Mathf.Abs(dx) != r && Mathf.Abs(dz) != r) {
                        continue;
                    }
                    var point = new RoadPoint(_point + new Vector3(dx * step, 0f, dz * step), _road);
                    if (point.GetPointNodes().Count > 0 && point.IsAvailible() && !_road.HavePoint(point.Point)) {
                        return point;
                    }
                }
            }
        }
        return null;
    }
}
