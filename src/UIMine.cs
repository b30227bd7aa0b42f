/*
 * Shows a mine entity as a scrolling grid of pooled tile views, with ore views on top, and replays
 * the mine's change events as queued animations. Opening binds the window to an EntityMine and
 * subscribes to its events. When the mine differs from the last one, opening also rebuilds the
 * grid from the entity's tiles and ores. Every event handler only enqueues work, and one coroutine
 * plays the queue in priority order, so local2global and the tile rows change in the order the
 * animations show. Adding a line shifts rows up, appends the entity's new bottom row, scrolls the
 * view back and pools the old top row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

public class UIMine : WindowBase
{
    [Tooltip("Объект, хранящий все тайлы")]
    public RectTransform Layout;

    [Tooltip("Объект, хранящий все руды")]
    public RectTransform OresLayout;

    [Tooltip("Скролл для смещения обзора шахты")]
    public RectTransform Scroller;

    [Tooltip("Префаб тайла шахты")]
    public UIMineTile TilePrefab;

    [Tooltip("Счётчик текущей глубины")]
    public Text DepthCounter;

    [Tooltip("Эффект пыли при углублении шахты")]
    public ParticleSystem DustParticles;

    [Tooltip("Список инструментов")]
    public GUIList Tools;

    [Tooltip("Индикатор. в который летят все полученные предметы")]
    public ResourceIndicator Box;

    [Tooltip("Части тайлов тени. Центр, Стороны, Угол, Внутренний угол")]
    public Sprite[] ShadowParts = new Sprite[4];

    /// <summary>
    /// Starts true so the first open builds the grid. It is set again when Open receives a
    /// different mine or a close interrupts animations, and it makes Init rebuild everything.
    /// </summary>
    private bool TargetChanged = true;

    private float tileWidth;
    private float tileHeight;
    private float offsetX;
    private float offsetY;
    private Vector3 tileHeightOffset;
    /// <summary>
    /// Offset between the mine's global rows and local grid rows: local row = global Y minus this
    /// value. It changes only on reset or when a line-added animation plays, so queued work sees
    /// the offset that matches the screen.
    /// </summary>
    private int local2global;
    private int GridWidth;
    private int GridHeight;

    /// <summary>
    /// Indexed [x, y], where y is the local row with 0 at the top. Rows move up by one each time
    /// NextLine runs.
    /// </summary>
    private UIMineTile[,] Tiles;
    private List<UIMineTile> activeTiles = new List<UIMineTile>();
    private List<UIMineItem> Ores = new List<UIMineItem>();
    /// <summary>
    /// Pooled tiles are deactivated and kept as the last children of Layout until reused.
    /// </summary>
    private Stack<UIMineTile> TilePool = new Stack<UIMineTile>();

    private Vector2 scrollerDefaultPosition;
    private UIMineTile[] currentHighlight;

    private Coroutine animationRoutine;
    /// <summary>
    /// Kept sorted by ascending priority, and PlayAnimationRoutine always takes the front entry.
    /// </summary>
    private List<AnimationQueueElement> animationQueue = new List<AnimationQueueElement>();
    private AudioObject descendSound;

    public EntityMine Target { get; private set; }

    /// <summary>
    /// Switching to a different mine flags a rebuild. If the base Open fails, the target is dropped
    /// again.
    /// </summary>
    public override bool Open(EntityBase _entity)
    {
        var mine = _entity as EntityMine;
        if (Target != mine)
        {
            Target = mine;
            TargetChanged = true;
        }
        if (Target != null && Open())
            return true;
        Target = null;
        return false;
    }

    protected override bool TryOpen()
    {
        return Target != null;
    }

    public override void OnOpen()
    {
        Target.OnLineAdded += OnLineAdded;
        Target.OnTilesModified += OnTilesModified;
        Target.OnTileVisibilityChanged += OnVisibilityChanged;
        Target.OnOreMined += OreMined;
        Target.OnOreMoved += OreMoved;
        Target.OnOreGathered += OreGathered;
        Target.OnToolUsed += OnToolUsed;
        Init();
    }

    public override void OnClose()
    {
        // Stopping the coroutine midway leaves the grid out of step with the mine. The queue is
        // therefore dropped, the descend effects are stopped, and TargetChanged forces a full
        // rebuild on the next open.
        if (Target != null)
        {
            Target.OnLineAdded -= OnLineAdded;
            Target.OnTilesModified -= OnTilesModified;
            Target.OnTileVisibilityChanged -= OnVisibilityChanged;
            Target.OnOreMined -= OreMined;
            Target.OnOreMoved -= OreMoved;
            Target.OnOreGathered -= OreGathered;
            Target.OnToolUsed -= OnToolUsed;
        }
        if (animationRoutine != null)
        {
            this.StopCoroutine(ref animationRoutine);
            TargetChanged = true;
            animationQueue.Clear();
            StopDescending();
        }
    }

    protected override void Awake()
    {
        base.Awake();
        // Tile size is read from the prefab's rect and fixes the spacing of every later grid
        // position.
        var rect = ((RectTransform)TilePrefab.transform).rect;
        tileWidth = rect.width;
        tileHeight = rect.height;

        TilePrefab.gameObject.SetActive(false);
        scrollerDefaultPosition = Scroller.anchoredPosition;

        tileHeightOffset = new Vector3(0, tileHeight, 0);
    }

    private void Init()
    {
        if (TargetChanged)
        {
            GridWidth = Target.Settings.GridWidth;
            GridHeight = Target.Settings.FloorLevel;
            // Centres the grid in Layout and points at the centre of the first column. For
            // example, a layout 500 wide with 5 tiles of 80 gives (500 - 400) * 0.5 + 40 = 90.
            offsetX = (Layout.rect.width - GridWidth * tileWidth) * 0.5f + tileWidth * 0.5f;
            offsetY = -tileHeight * 0.5f;

            Tiles = new UIMineTile[GridWidth, GridHeight];
        }

        // The tool list is rebuilt on every open, whether or not the mine changed.
        Tools.Clear();
        foreach (var tool in Target.Settings.Tools)
        {
            Tools.GetItem<UIMineTool>(null, true).Init(tool);
        }

        if (TargetChanged)
            ResetTiles();
    }

    private UIMineTile TilePop()
    {
        UIMineTile tile;
        if (TilePool.Count > 0)
        {
            tile = null;
            // Pooled entries that compare to null, such as destroyed Unity objects, are skipped.
            // If the pool runs out, a new tile is instantiated under Layout.
            while (tile == null && TilePool.Count > 0)
                tile = TilePool.Pop();
            if (tile != null)
            {
                tile.gameObject.SetActive(true);
                activeTiles.Add(tile);
                return tile;
            }
        }
        tile = Instantiate(TilePrefab.gameObject).GetComponent<UIMineTile>();
        tile.transform.SetParent(Layout.transform, false);
        tile.gameObject.SetActive(true);
        activeTiles.Add(tile);
        return tile;
    }

    private void TilePush(UIMineTile _tile)
    {
        _tile.Deinit();
        _tile.gameObject.SetActive(false);
        // Moving the tile to the last sibling keeps inactive pool objects after the active ones
        // that SortTiles orders by index.
        _tile.transform.SetSiblingIndex(_tile.transform.parent.childCount - 1);
        TilePool.Push(_tile);
        activeTiles.Remove(_tile);
    }

    public void SetHighlight(EntityMine.Tile[] _tiles, UIMineTile.HighlightType _highlight)
    {
        HideHighlight();
        if (_tiles == null || _tiles.Length == 0)
            return;
        currentHighlight = new UIMineTile[_tiles.Length];
        // Highlight tiles carry global rows, and Global2Local(0) gives the shift to local rows.
        // Cells outside the grid stay null in currentHighlight and are skipped when hidden.
        int offset = Target.Global2Local(0);
        for (int i = _tiles.Length - 1; i >= 0; i--)
        {
            var tile = _tiles[i];
            var uimTile = Tiles.Get(tile.X, tile.Y + offset);
            if (uimTile != null)
                uimTile.ShowHighlight(_highlight);
            currentHighlight[i] = uimTile;
        }
    }

    public void HideHighlight()
    {
        if (currentHighlight == null)
            return;
        for (int i = currentHighlight.Length - 1; i >= 0; i--)
        {
            var tile = currentHighlight[i];
            if (tile != null)
                tile.HideHightlight(false);
        }
        currentHighlight = null;
    }

    /// <summary>
    /// False while any queued animation is still playing.
    /// </summary>
    public bool IsInteractable
    {
        get { return animationRoutine == null; }
    }

    /// <summary>
    /// Defaults to priority 100, with no reference, which means no deduplication.
    /// </summary>
    private void AddAnimation(Func<IEnumerator> _routineCaller, int _priority = 100, object _reference = null, bool _overrideReference = true)
    {
        _AddAnimation(new AnimationQueueElement(_routineCaller, _priority, _reference), _overrideReference);
    }

    private void AddAnimation(Action _actionCaller, int _priority = 100, object _reference = null, bool _overrideReference = true)
    {
        _AddAnimation(new AnimationQueueElement(_actionCaller, _priority, _reference), _overrideReference);
    }

    private void _AddAnimation(AnimationQueueElement _animation, bool _overrideReference)
    {
        // References match by reference equality, so identical string literals match. With
        // _overrideReference the older queued entry is removed. Otherwise the new entry is
        // dropped, returning before any coroutine start.
        for (var i = animationQueue.Count - 1; i >= 0; i--)
        {
            var anim = animationQueue[i];
            if (_animation.Reference != null && anim.Reference == _animation.Reference)
            {
                if (_overrideReference)
                    animationQueue.RemoveAt(i);
                else
                    return;
            }
        }
        // Scanning from the back, the new entry goes right after the last entry whose priority is
        // not higher, so equal priorities keep arrival order. If every entry is higher, it goes
        // first. For example, [100, 100, 101] plus a new 100 becomes [100, 100, new 100, 101].
        bool added = false;
        for (var i = animationQueue.Count - 1; i >= 0; i--)
        {
            var anim = animationQueue[i];
            if (!added && _animation.Priority >= anim.Priority)
            {
                animationQueue.Insert(i + 1, _animation);
                added = true;
            }
        }
        if (!added)
            animationQueue.Insert(0, _animation);
        if (animationRoutine == null)
            animationRoutine = StartCoroutine(PlayAnimationRoutine());
    }

    #region Animations

    private IEnumerator PlayAnimationRoutine()
    {
        // Waiting two frames lets events raised together collect and sort by priority before the
        // first one plays.
        yield return null;
        yield return null;
        // Entries added during playback are sorted into the remaining queue and played in this
        // same loop. animationRoutine is cleared only once the queue is empty.
        while (animationQueue.Count > 0)
        {
            AnimationQueueElement animation = animationQueue[0];
            animationQueue.RemoveAt(0);
            if (animation.Function != null)
            {
                // The routine's yielded values are passed through, so its waits hold up the rest
                // of the queue.
                var routine = animation.Function();
                do
                    yield return routine.Current;
                while (routine.MoveNext());
            }
            else
                animation.Action.Execute();
        }
        animationRoutine = null;
    }

    /// <summary>
    /// Holds either a coroutine factory or an instant action, depending on which constructor was
    /// used. The playback loop checks Function first.
    /// </summary>
    private class AnimationQueueElement
    {
        public int Priority;
        public Func<IEnumerator> Function;
        public Action Action;
        public object Reference;

        public AnimationQueueElement(Func<IEnumerator> _function, int _priority, object _reference = null)
        {
            Function = _function;
            Priority = _priority;
            Reference = _reference;
        }

        public AnimationQueueElement(Action _action, int _priority, object _reference = null)
        {
            Action = _action;
            Priority = _priority;
            Reference = _reference;
        }
    }

    private void OnLineAdded(IList<EntityMine.Tile> _tiles, int _depth)
    {
        // The offset and the new bottom row are captured now, because later events may change the
        // mine before this animation plays.
        int newOffset = Target.Local2Global(0);
        var floorLine = Target.Tiles[GridHeight - 1];
        // Because of the shared references without override, one burst of lines gets a single
        // Start and a single Stop. Two events queue Start(100), line1(100), line2(100), Stop(101):
        // the second Start and Stop are dropped, and line2 sorts in before priority 101.
        AddAnimation(StartDescending, _reference: "StartDescending", _overrideReference: false);
        AddAnimation(() => OnLineAddedRoutine(floorLine, _depth, newOffset));
        AddAnimation(StopDescending, 101, "StopDescending", false);
    }

    private void StartDescending()
    {
        // Any descend sound still playing is stopped first, so only one runs.
        DustParticles.Play();
        if (descendSound != null)
            descendSound.Stop();
        descendSound = AudioController.Play("MineDescend");
        if (descendSound != null)
            descendSound.FadeIn(0.15f);
    }

    private void StopDescending()
    {
        DustParticles.Stop();
        if (descendSound != null)
        {
            descendSound.Stop(0.4f);
            descendSound = null;
        }
    }

    private IEnumerator OnLineAddedRoutine(EntityMine.Tile[] _newLine, int _depth, int _newOffset)
    {
        // NextLine moves all content up one tile, and starting the scroller one tile lower keeps
        // the picture still. It then eases back to its default over about half a second, since t
        // grows by twice the frame time, with a small random shake.
        var startScrollerPosition = Scroller.anchoredPosition + Vector2.down * tileHeight;
        local2global = _newOffset;
        var removed = NextLine(_newLine);
        Scroller.anchoredPosition = startScrollerPosition;
        float t = 0;
        while (t < 1f)
        {
            Scroller.anchoredPosition = Vector2.Lerp(startScrollerPosition, scrollerDefaultPosition, t) + Extensions.RandomXY(Vector2.one, -1, 1);
            t += Time.deltaTime * 2;
            yield return null;
        }
        Scroller.anchoredPosition = scrollerDefaultPosition;
        DepthCounter.text = _depth.ToString();
        // Top-row tiles return to the pool only after the scroll, so they stay visible while
        // sliding out.
        foreach (var tile in removed)
            TilePush(tile);
    }

    private void OnToolUsed(EntityMineSettings.ToolLogic _logic, EntityMine.Tile _tile, EntityMine.Tile[] _tiles)
    {
        AddAnimation(() => UIMineToolAnimation.PlayAnimation(this, _tile, _logic.Settings, _tiles));
    }

    private void OnTilesModified(IList<EntityMine.Tile> _tiles)
    {
        AddAnimation(() => RefreshTiles(_tiles));
    }

    private void OnVisibilityChanged(IList<EntityMine.Tile> _tiles)
    {
        AddAnimation(() =>
        {
            List<UIMineTile> tilesToRefreshShadow = new List<UIMineTile>();
            foreach (var tile in _tiles)
            {
                // local2global is read when the action plays, so it matches rows scrolled in by
                // earlier animations. Shadows depend on neighbours, so each changed tile refreshes
                // its 3x3 neighbourhood, deduplicated.
                int ly = tile.Y - local2global;
                for (int y = ly - 1; y <= ly + 1; y++)
                for (int x = tile.X - 1; x <= tile.X + 1; x++)
                {
                    var _tile = GetTile(x, y);
                    if (_tile != null)
                        tilesToRefreshShadow.AddOnce(_tile);
                }
            }
            foreach (var tile in tilesToRefreshShadow)
            {
                tile.RefreshShadowMask();
                tile.RefreshOre();
            }
        });
    }

    private UIMineItem OreCreate(EntityMine.OreItem _ore)
    {
        return OreCreate(_ore, _ore.X, _ore.Y);
    }

    private UIMineItem OreCreate(EntityMine.OreItem _ore, int _x, int _y)
    {
        // Creates a new view from the ore's prefab, places it at local row _y - local2global and
        // registers it in Ores. The pick sound plays on every call, including once per ore during
        // a reset.
        UIMineItem uimOre = Instantiate(_ore.Ore.Prefab.gameObject).GetComponent<UIMineItem>();
        var rect = (RectTransform)uimOre.transform;
        rect.SetParent(OresLayout, false);
        rect.anchoredPosition = GetGridPosition(_x, _y - local2global);
        uimOre.Init(_ore);
        Ores.Add(uimOre);
        AudioController.Play("PickOre");
        return uimOre;
    }

    /// <summary>
    /// With _destroyPrefab false, the object is only unregistered.
    /// </summary>
    private void OreDestroy(UIMineItem _item, bool _destroyPrefab = true)
    {
        if (_item == null)
            return;
        Ores.Remove(_item);
        if (_destroyPrefab)
            Destroy(_item.gameObject);
    }

    public UIMineItem OreFind(EntityMine.OreItem _oreItem)
    {
        for (int i = Ores.Count - 1; i >= 0; i--)
        {
            var item = Ores[i];
            if (item.Target == _oreItem)
                return item;
        }
        return null;
    }

    /// <summary>
    /// Searches the entity's ore list, not the views, by exact coordinates.
    /// </summary>
    public EntityMine.OreItem OreFind(int _x, int _y)
    {
        for (int i = Target.Ores.Count - 1; i >= 0; i--)
        {
            var item = Target.Ores[i];
            if (item.X == _x && item.Y == _y)
                return item;
        }
        return null;
    }

    private void OreMined(EntityMine.Tile _tile, EntityMine.OreItem _oreItem)
    {
        // The position is captured at event time because the ore item may move before this runs. A
        // later OreMoved entry at priority 102 animates the view from there.
        int x = _oreItem.X;
        int y = _oreItem.Y;
        AddAnimation(() => OreCreate(_oreItem, x, y));
    }

    private void OreGathered(EntityMine.OreItem _oreItem)
    {
        AddAnimation(() => GatherAnim(_oreItem));
    }

    private IEnumerator GatherAnim(EntityMine.OreItem _oreItem)
    {
        UIMineItem item = OreFind(_oreItem);
        if (item == null)
            yield break;
        // The view is unregistered but not destroyed here, because PlayGather receives it with Box
        // as destination. The 0.1 s wait staggers consecutive gathers.
        Ores.Remove(item);
        item.PlayGather(Box);
        yield return new WaitForSeconds(0.1f);
    }

    private void OreMoved(EntityMine.OreItem _oreItem, int _yFrom)
    {
        // Priority 102 runs after line and descend entries. With the ore as a non-overriding
        // reference, only the first queued move per ore is kept. The routine reads the current Y
        // when it plays, so moves 5→6 then 6→8 become one move from 5 to 8, lasting |8 - 5| * 0.3
        // + 0.3 = 1.2 s.
        AddAnimation(() => OreMovedRoutine(_oreItem, _yFrom), 102, _oreItem, false);
    }

    private IEnumerator OreMovedRoutine(EntityMine.OreItem _oreItem, int _yFrom)
    {
        UIMineItem item = OreFind(_oreItem);
        if (item == null)
            yield break;

        yield return item.Move(GetGridPosition(_oreItem.X, _yFrom - local2global),
            GetGridPosition(_oreItem.X, _oreItem.Y - local2global), Mathf.Abs(_oreItem.Y - _yFrom) * 0.3f + 0.3f);
    }

    #endregion

    private void ResetTiles()
    {
        // Pools every tile and destroys every ore view, then recreates all grid cells and ores
        // from the mine's current state.
        local2global = Target.Local2Global(0);
        Scroller.anchoredPosition = scrollerDefaultPosition;
        for (int i = activeTiles.Count - 1; i >= 0; i--)
            TilePush(activeTiles[i]);
        activeTiles.Clear();
        for (int i = Ores.Count - 1; i >= 0; i--)
            OreDestroy(Ores[i]);
        for (int y = 0; y < GridHeight; y++)
        for (int x = 0; x < GridWidth; x++)
        {
            var tile = Target.Tiles[y][x];
            AddTile(tile, x, y);
        }
        foreach (var ore in Target.Ores)
        {
            OreCreate(ore);
        }
        SortTiles();
        DepthCounter.text = Target.Depth.ToString();
    }

    private UIMineTile[] NextLine(EntityMine.Tile[] _newLine)
    {
        UIMineTile[] removed = new UIMineTile[GridWidth];
        for (int x = removed.Length - 1; x >= 0; x--)
            removed[x] = Tiles[x, 0];
        // Each row shifts up one. The bottom row still points at the old bottom tiles until
        // AddTile overwrites it below.
        for (int y = 1; y < GridHeight; y++)
        for (int x = 0; x < GridWidth; x++)
        {
            Tiles[x, y - 1] = Tiles[x, y];
        }
        // Every child moves up, including inactive pooled tiles, which are repositioned when next
        // popped.
        foreach (Transform trans in Layout)
            trans.localPosition += tileHeightOffset;
        foreach (Transform trans in OresLayout)
            trans.localPosition += tileHeightOffset;
        int ny = GridHeight - 1;
        for (int x = 0; x < _newLine.Length; x++)
        {
            AddTile(_newLine[x], x, ny);
            // The three rows above the new one refresh their blocks against their new neighbour.
            // GridHeight must be at least 4, or this row index goes negative.
            for (int y = (ny-3); y < ny; y++)
                Tiles[x, y].RefreshBlock();
        }
        SortTiles();

        return removed;
    }

    private void AddTile(EntityMine.Tile _tile, int _x, int _y)
    {
        UIMineTile tile = TilePop();
        Tiles[_x, _y] = tile;
        tile.Init(_tile);
        ((RectTransform) tile.transform).anchoredPosition = GetGridPosition(_x, _y);
    }

    public void RefreshTiles(IList<EntityMine.Tile> _tiles)
    {
        var refreshTiles = new List<UIMineTile>();
        // Entity tiles use global rows, and subtracting local2global maps them to grid rows. Each
        // tile and its Dir4 neighbours are refreshed, and GetTile skips positions outside the
        // grid.
        int offset = -local2global;
        foreach (var tile in _tiles)
        {
            if (tile == null)
                continue;
            var y = tile.Y + offset;
            var thisTile = GetTile(tile.X, y);
            if (thisTile != null)
                refreshTiles.Add(thisTile);
            foreach (var dir in EntityMine.Tile.Dir4)
            {
                thisTile = GetTile(tile.X + dir.Left, y + dir.Right);
                if (thisTile != null)
                    refreshTiles.AddOnce(thisTile);
            }
        }
        foreach (var tile in refreshTiles)
            tile.RefreshBlock();
    }

    /// <summary>
    /// Returns the anchored centre of a cell, with y growing downward. With offsetX 90, offsetY -40
    /// and 80x80 tiles, cell (2, 3) maps to (250, -280). Passing _isLocal false converts a global
    /// row first.
    /// </summary>
    public Vector2 GetGridPosition(int _x, int _y, bool _isLocal = true)
    {
        if (!_isLocal)
            _y -= local2global;
        return new Vector2(offsetX + tileWidth * _x, offsetY - tileHeight * _y);
    }

    /// <summary>
    /// Returns null for any position outside the grid instead of throwing.
    /// </summary>
    private UIMineTile GetTile(int _x, int _y)
    {
        if (_x < 0 || _x >= GridWidth || _y < 0 || _y >= GridHeight)
            return null;
        return Tiles[_x, _y];
    }

    /// <summary>
    /// Sibling order sets draw order, so tiles later in the sorted list render on top.
    /// </summary>
    private void SortTiles()
    {
        activeTiles.Sort((_l, _r) => Math.Sign(GetTileDepth(_l) - GetTileDepth(_r)));
        for (int i = 0; i < activeTiles.Count; i++)
            activeTiles[i].transform.SetSiblingIndex(i);
    }

    private int GetTileDepth(UIMineTile _tile)
    {
        // Block id weighs 1000 per step, then row times GridWidth, then column. For example,
        // GridWidth 5, X 2, a row term of 3 and block id 1 give 2 + 15 + 1000 = 1017.
        return _tile.Target.X + (_tile.Target.Y + local2global) * GridWidth + _tile.Target.Block.id * 1000;
    }
}
