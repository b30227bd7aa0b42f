/*
 * Lets the player drag a mining tool onto the mine grid. During a drag it watches
 * UIMineTile.CurrentTile and highlights either the tool's target tiles or the rejected tile. On
 * drop it checks the tile, requests payment for one tool item and applies the tool. The icon and
 * count rebuild whenever the player's count of this tool's item changes.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Items;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class UIMineTool : DragItemPrefab
{
    public UIMine Owner;

    public EntityMineSettings.ToolLogic TargetTool { get; private set; }
    public void Init(EntityMineSettings.Tool _tool)
    {
        TargetTool = _tool.Logic;
        Init(_tool.ItemData.icon, Player.Current.Items.ItemCount(_tool.Item).ToString());
    }

    protected override void Awake()
    {
        base.Awake();
        iconScaleTweener.from = Vector3.one;
        iconScaleTweener.to = Vector3.one * 0.9f;
    }

    private void OnEnable()
    {
        Mimenia.SDK.Items.PlayerItems.OnGlobalItemsUpdate += OnItemsChanged;
    }
    private void OnDisable()
    {
        Mimenia.SDK.Items.PlayerItems.OnGlobalItemsUpdate -= OnItemsChanged;
    }

    private void OnItemsChanged(int _id, int _count, GameObject _object, StatisticTag _tag)
    {
        // Changes to other items are ignored; a matching change rebuilds the icon and count from
        // the same tool settings.
        if (TargetTool == null || _id != TargetTool.Settings.Item) return;
        Init(TargetTool.Settings);
    }

    public override void OnBeginDrag(PointerEventData _eventData)
    {
        if (!Active) return;
        // Clearing both tiles drops any hover state from before the drag, so highlighting starts
        // only once the pointer enters a tile.
        UIMineTile.CurrentTile = null;
        previousTile = null;

        base.OnBeginDrag(_eventData);
    }

    /// <summary>
    /// This field is static and shared by every tool. It holds the last tile seen during a drag, so
    /// highlights are rebuilt only when the hovered tile changes.
    /// </summary>
    static UIMineTile previousTile;

    public override void OnDrag(PointerEventData eventData)
    {
        base.OnDrag(eventData);
        if (!Active || !Owner.IsInteractable) return;

        if (UIMineTile.CurrentTile != previousTile)
        {
            previousTile = UIMineTile.CurrentTile;
            var tileTarget = previousTile == null ? null : previousTile.Target;

            // A visible tile that accepts the tool lights every tile it would affect. A visible
            // tile that rejects it lights only itself as unavailable, and anything else clears the
            // highlight.
            if (tileTarget != null && tileTarget.IsVisible && TargetTool.CanBePlaced(tileTarget))
            {
                var tiles = TargetTool.GetTargets(Owner.Target, tileTarget.X, tileTarget.YLocal);
                Owner.SetHighlight(tiles, UIMineTile.HighlightType.Available);
            }
            else if (tileTarget != null && tileTarget.IsVisible)
            {
                Owner.SetHighlight(new EntityMine.Tile[] { tileTarget },
                    UIMineTile.HighlightType.Unavailble);
            }
            else
            {
                Owner.HideHighlight();
            }
        }
    }

    public override void OnEndDrag(PointerEventData _eventData)
    {
        base.OnEndDrag(_eventData);
        if (!Active || !Owner.IsInteractable) return;

        Owner.HideHighlight();
        previousTile = null;

        if (UIMineTile.CurrentTile != null)
        {
            var tile = UIMineTile.CurrentTile;
            UIMineTile.CurrentTile = null;

            if (tile != null)
            {
                UseTool(tile);
            }
        }
    }
    public void UseTool(UIMineTile _uiTile)
    {
        EntityMine.Tile tile = _uiTile.Target;
        // Hidden tiles, and tiles where the tool cannot be placed or used, are rejected before any
        // payment is requested.
        if (!tile.IsVisible || !TargetTool.CanBePlaced(tile) || !TargetTool.IsUseable(tile))
            return;

        var list = new List<Item>() { new Item(TargetTool.Settings.ItemData, 1) };

        Payment.PurchaseShortage(list, StatisticTag.RECIPE, () =>
        {
            // The mine view opens for the tile's owner if needed, and one tool item is removed
            // only when Use reports true.
            if (!Owner.IsOpened) Owner.Open(tile.Owner);
            if (TargetTool.Use(tile)) Player.Current.Items.RemoveItem(
                TargetTool.Settings.Item, 1, _uiTile.gameObject, StatisticTag.MINE_USE_TOOL);
        }, null, _uiTile.gameObject);
    }
}
