/*
 * Drives a popup for a targeted entity that offers recipe or harvest items to drag onto entities
 * in the world. Open checks the player's level against the entity's lowest-level recipe. OnOpen
 * then runs Init, which gathers targets and their job-queue components, subscribes to their
 * production events, fills the item pool from the subclass's SetUIInfo, and can draw a smoothed
 * line through several targets. While a recipe drag is active, a coroutine raycasts every frame
 * and passes each hit to the abstract DragHandle. OnClose undoes the subscriptions, drag items,
 * progress bar and zoom, and clears the static CurrentFeedWindow that GetItemObject reads.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Pathfinding.Util;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;

public abstract class UIFeedBase : WindowBase, ITargetedWindow
{
    /// <summary>
    /// Pairs an entity data asset with a sprite that replaces the recipe icons shown for entities
    /// using that data.
    /// </summary>
    [Serializable]
    class CustomEntityIcon
    {
        public EntityData Entity;
        public Sprite Icon;

        public CustomEntityIcon(EntityData _entity, Sprite _icon)
        {
            Entity = _entity;
            Icon = _icon;
        }
    }

    [SerializeField] protected GroupLayoutPool RecieptItems;
    /// <summary>
    /// Searched by GetSawingIcon. When several entries share the same EntityData, the first one in
    /// the list wins.
    /// </summary>
    [SerializeField] private List<CustomEntityIcon> customIcons = new List<CustomEntityIcon>();
    /// <summary>
    /// Seconds between replays of the arrow's "Start" state in UpdateAnimation.
    /// </summary>
    public float animDelay = 8f;
    [SerializeField] private GameObject smallBgGameObject;
    [SerializeField] private Animator arrowAnimation;
    /// <summary>
    /// One is 1, so Two is 2. GetPosition uses these to choose a set of layout offsets.
    /// </summary>
    public enum ItemCount { One = 1, Two }
    /// <summary>
    /// When true, Init collects from the target as soon as the window opens.
    /// </summary>
    public bool CollectInTap;
    public bool MoveCamera;
    /// <summary>
    /// When true, OnOpen saves the current zoom and zooms to the minimum level, and OnClose
    /// restores the saved zoom.
    /// </summary>
    public bool AutoZoomIn;
    /// <summary>
    /// Optional. No line is drawn when it is null or when there are fewer than two targets.
    /// </summary>
    public LineRenderer LineDrawer;
    private const int SwipeCountBeforeZoom = 3;
    /// <summary>
    /// Caps how many target positions enter the line before smoothing.
    /// </summary>
    private const int SwipeLineMaxEntities = 5;

    protected UIFeedBase()
    {
    }

    protected void SetAxis(bool vertical)
    {
        // InitReciept passes true when there are more than two recipes, so longer lists fill along
        // the vertical axis first.
        RecieptItems.GetComponent<GridLayoutGroup>().startAxis = !vertical ? GridLayoutGroup.Axis.Horizontal : GridLayoutGroup.Axis.Vertical;
    }

    protected Sprite GetSawingIcon(EntityBase _entity)
    {
        // Find returns null when no entry matches, and this method then returns null. Callers then
        // fall back to the item's own icon with ??.
        var result = customIcons.Find(t => t.Entity == _entity.EntityData);
        return result == null ? null : result.Icon;
    }

    public GroupLayoutPool getRecieptItems
    {
        get { return RecieptItems; }
    }

    /// <summary>
    /// Reads the first target. The setter replaces the whole array with a one-element array, so the
    /// default SetTargets leaves exactly one target.
    /// </summary>
    protected EntityBase target
    {
        get
        {
            if (targets == null || targets.Length == 0) return null;
            return targets[0];
        }
        set
        {
            targets = new[] { value };
        }
    }

    protected ComponentJobQueueData[] targetJobs { get; private set; }
    /// <summary>
    /// The job component of the first target. It can be null when that entity has no such
    /// component.
    /// </summary>
    protected ComponentJobQueueData targetJob
    {
        get
        {
            if (targetJobs == null || targetJobs.Length == 0) return null;
            return targetJobs[0];
        }
    }
    /// <summary>
    /// Set in OnOpen and cleared in OnClose, so static callers can reach the window that is open.
    /// </summary>
    public static UIFeedBase CurrentFeedWindow;
    protected EntityBase[] targets;
    protected bool IsDragging;
    protected bool isCollected = false;

    /// <summary>
    /// Walks the pool by index until getElement returns null. It returns the element whose
    /// DragItemPrefab.ItemId matches the item's id, using -1 for a null item. For example, with no
    /// match and _returnFirstIfNotFound true, it returns element 0.
    /// </summary>
    public static GameObject GetItemObject([CanBeNull] ItemData _item, bool _returnFirstIfNotFound = false)
    {
        if (CurrentFeedWindow == null) return null;
        var items = CurrentFeedWindow.RecieptItems;
        var item = _item != null ? _item.id : -1;
        int i = 0;
        GameObject result = null;
        while (true)
        {
            LayoutElement e = items.getElement(i++, false, true);
            if (e == null) break;
            if (result == null) result = e.gameObject;
            DragItemPrefab prefab = e.GetComponent<DragItemPrefab>();
            if (prefab.ItemId == item) return e.gameObject;
        }
        return _returnFirstIfNotFound ? result : null;
    }

    /// <summary>
    /// Items being dragged (isDrug) stay active with only their background turned off, so an
    /// ongoing drag is not cut short.
    /// </summary>
    protected virtual void HidePanelAndItems()
    {
        HidePanel();
        arrowAnimation.gameObject.SetActive(false);
        DragItemPrefab[] childrens = GetComponentsInChildren<DragItemPrefab>();
        for (int i = 0; i < childrens.Length; i++)
        {
            if (!childrens[i].isDrug) childrens[i].gameObject.SetActive(false);
            else childrens[i].ActiveBG(false);
        }
    }

    protected void ShowPanel()
    {
        HidePanel();
        arrowAnimation.gameObject.SetActive(true);
        StartAnim();
        smallBgGameObject.SetActive(true);
    }

    protected void HidePanel()
    {
        smallBgGameObject.SetActive(false);
    }

    protected bool IsInCollectedItem(EntityBase entity)
    {
        // Holds the entities handled during the current drag. It is cleared at drag start and
        // whenever production starts or finishes.
        return CollectedItem.Contains(entity);
    }

    protected void AddInCollectedItem(EntityBase addedEntity)
    {
        CollectedItem.AddOnce(addedEntity);
        // Setting isCollected makes ReciepeDragEnd close the window once the drag ends.
        isCollected = true;
    }

    protected List<EntityBase> CollectedItem = new List<EntityBase>();
    protected float lastZoom = -1f;

    /// <summary>
    /// Resets the swipe count and collected list for a new drag. The coroutine is started only when
    /// the object is active, because Unity cannot start coroutines on inactive objects.
    /// </summary>
    protected virtual void ReciepeDragStart(int _reciepeId)
    {
        IsDragging = true;
        swiped = 0;
        CollectedItem.Clear();
        if (gameObject.activeSelf) StartCoroutine(DragHandlerRoutine(_reciepeId));
    }
    
    /// <summary>
    /// A true result marks a successful hit and counts as one swipe.
    /// </summary>
    protected abstract bool DragHandle([NotNull] GameObject _mouseObject, int _reciepeId);

    /// <summary>
    /// Overriding this to return true makes the drag routine test every object under the pointer
    /// instead of only one.
    /// </summary>
    protected virtual bool UseMultiraycast()
    {
        return false;
    }

	private int swiped = 0;

	private void Swiped()
	{
		swiped++;
	}

    private IEnumerator DragHandlerRoutine(int _reciepeId)
    {
        // Runs once per frame while the left mouse button is held, and ends on release.
        while (Input.GetMouseButton(0))
        {
            if (UseMultiraycast())
            {
                var objects = GameCamera.instance.GetScreenPointObjects();
                // Visits the hit objects from last to first.
                for (int i = objects.Length - 1; i >= 0; i--)
				{
                    if (DragHandle(objects[i], _reciepeId)) Swiped();
				}
            }
            else
            {
                var gameObject = GameCamera.instance.GetScreenPointObject();
                if (gameObject != null && DragHandle(gameObject, _reciepeId)) Swiped();
            }

            yield return null;
        }
    }

    protected virtual void ReciepeDragEnd()
    {
        IsDragging = false;
        // A lastZoom of -1 means there is nothing to restore. A non-negative value is a zoom saved
        // during the drag.
        if (lastZoom >= 0f)
        {
            GameCamera.instance.Zoom(lastZoom, false);
            lastZoom = -1f;
        }
        // The window closes at drag end only if at least one entity was collected.
        if (isCollected) Close();
    }

    /// <summary>
    /// Returns fixed offsets: one point for One, and two points for Two.
    /// </summary>
    public static Vector3[] GetPosition(ItemCount count)
    {
        if (count == ItemCount.One)
            return new[] { new Vector3(45f, 5f, 0f) };
        return new[] { new Vector3(40f, 45f, 0f), new Vector3(0f, -60f, 0f) };
    }

    protected abstract void SetUIInfo(ref FeedUIResult _info);

    protected virtual void SetTargets(EntityBase _entity)
    {
        target = _entity;
    }

    public virtual void Init(EntityBase _entity)
    {
        // Detaches handlers from the previous targets before the arrays are replaced. Otherwise
        // those components would keep calling this window.
        Unsubscribe();
        targets = null;
        targetJobs = null;
        if (_entity == null)
        {
            Close();
            return;
        }

        SetTargets(_entity);
        // An overriding SetTargets can leave targets null to reject the entity.
        if (targets == null)
        {
            Close();
            return;
        }
        targetJobs = new ComponentJobQueueData[targets.Length];
        // Entries stay null for targets without a job-queue component, and the loops below skip
        // them.
        for (int i = targets.Length - 1; i >= 0; --i) targetJobs[i] = targets[i].GetData<ComponentJobQueueData>();

        foreach (var component in targetJobs)
        {
            if (component == null) continue;
            component.OnProduceBegin += OnProduceBegin;
            component.OnProduceFinish += OnProduceEnd;
        }
        UpdateUI(false);
        AfterInit();

        // Computed before the CollectInTap claim, so the line filter below uses the drops that
        // were pending when the window opened.
        bool collectDrop = targetJob != null && targetJob.GotDrop();

        if (CollectInTap)
        {
            EntityProducer producer = target as EntityProducer;
            if (producer != null) producer.TryCollect();
            else if (targetJob != null) targetJob.ClaimDropAll(true);
        }

        // Scrolling the camera closes the window unless it is set to close only manually.
        GameCamera.OnScrollBegin += OnScrollBegin;

        if (LineDrawer == null || targets.Length < 2) return;

        // When the first target has drops, the line keeps targets that have drops. Otherwise it
        // keeps targets that have no job.
        List<EntityBase> unprocessedEncounteredTargets = new List<EntityBase>(targets.Length);
        foreach (var t in targetJobs)
        {
            if (t == null) continue;
            if (collectDrop && t.GotDrop())
            {
                unprocessedEncounteredTargets.Add(t.Entity);
                continue;
            }
            if (!collectDrop && !t.GotJob())
            {
                unprocessedEncounteredTargets.Add(t.Entity);
                continue;
            }
        }
        // The window closes when no target qualifies. With exactly one qualifying target, it stays
        // open but draws no line.
        if (unprocessedEncounteredTargets.Count == 0)
        {
            Close();
            return;
        }
        if (unprocessedEncounteredTargets.Count < 2) return;
        List<EntityBase> processedEncounteredTargets = new List<EntityBase>(unprocessedEncounteredTargets.Count);
        // The chain starts at the first target. If that target did not qualify, Remove does
        // nothing and it still starts the path.
        processedEncounteredTargets.Add(target);
        unprocessedEncounteredTargets.Remove(target);

        EntityBase lastTarget = null;
        // Builds a greedy nearest-neighbour chain. Each candidate scores its distance plus 25
        // times the cosine between the direction back to the previous point and the direction to
        // the candidate, which penalises doubling back. For example, a point 10 units straight
        // back scores 35, while one 20 units straight ahead scores -5 and is chosen.
        while (true)
        {
            EntityBase currentTarget = processedEncounteredTargets.Last(), nextTarget = null;
            Vector3 lastTargetPositionOffset = currentTarget.ViewObjectWorldPosition;
            float dst = float.MaxValue;
            Vector3 lastTargetDir = lastTarget != null ? (lastTarget.ViewObjectWorldPosition - lastTargetPositionOffset).normalized : Vector3.zero;
            foreach (EntityBase t in unprocessedEncounteredTargets)
            {
                Vector3 pos_ = t.ViewObjectWorldPosition - lastTargetPositionOffset;
                float mgnt = pos_.magnitude;
                float newDist = mgnt + ((lastTarget != null ? Vector3.Dot(lastTargetDir, pos_ / mgnt) : 0) * 25);
                if (newDist < dst)
                {
                    nextTarget = t;
                    dst = newDist;
                }
            }
            if (nextTarget == null) break;
            lastTarget = currentTarget;
            unprocessedEncounteredTargets.Remove(nextTarget);
            processedEncounteredTargets.Add(nextTarget);
        }
        // Compared with a squared distance. At zoom 1, only points within 20 units of the first
        // point are kept.
        float dist = (400f * GameCamera.instance.zoom);
        Vector3 firstPos = processedEncounteredTargets.First().ViewObjectWorldPosition;
        int k = 0;
        List<Vector3> ps = new List<Vector3>(processedEncounteredTargets.Count);
        foreach (var t in processedEncounteredTargets)
        {
            var pos = t.ViewObjectWorldPosition;
            if ((pos - firstPos).sqrMagnitude < dist && k < SwipeLineMaxEntities)
            {
                ps.Add(pos);
                if (++k >= SwipeLineMaxEntities) break;
            }
        }
        ps = SmoothBezier(ps);
        // Shifts every point 2 units toward the camera, so the line is drawn in front of the
        // entities.
        var sd = Camera.main.transform.forward*2;
        int n = 0;
        LineDrawer.SetVertexCount(ps.Count);
        for (int p = 0; p < ps.Count; p++)
        {
            LineDrawer.SetPosition(n++, ps[p] - sd);
        }
        LineDrawer.enabled = true;
        gameObject.SetActive(true);
        // Started by name so that OnClose can stop it by name.
        StartCoroutine("DrawerShow");
    }

    /// <summary>
    /// Paths with two or fewer points are returned unchanged as the same list. Each segment yields
    /// 2^_subdivisions samples, with tangents taken from neighbouring points, and the last point is
    /// added at the end. For example, 5 points with the defaults give 4*8+1 = 33 points in a list
    /// claimed from ListPool.
    /// </summary>
    public static List<Vector3> SmoothBezier(List<Vector3> _path, float _bezierTangentLength = 0.5f, int _subdivisions = 3)
    {
        if (_path.Count <= 2) return _path;
        if (_subdivisions < 0)
        {
            _subdivisions = 0;
        }

        int pointsPerCurve = 1 << _subdivisions;

        List<Vector3> result = ListPool<Vector3>.Claim();
        for (int i = 0; i < _path.Count - 1; i++)
        {
            Vector3 p0a;
            Vector3 p1a;

            if (i == 0)
            {
                p0a = _path[i + 1] - _path[i];
            }
            else
            {
                p0a = _path[i + 1] - _path[i - 1];
            }


            if (i >= _path.Count - 2)
            {
                p1a = _path[i] - _path[i + 1];
            }
            else
            {
                p1a = _path[i] - _path[i + 2];
            }

            p0a *= _bezierTangentLength;
            p1a *= _bezierTangentLength;

            Vector3 p0 = _path[i + 0];
            Vector3 p1 = p0 + p0a;
            Vector3 p2 = _path[i + 1];
            Vector3 p3 = p2 + p1a;

            for (int j = 0; j < pointsPerCurve; j++)
            {
                // The argument order p0, p1, p3, p2 places the tangent points p1 and p3 between
                // the endpoints p0 and p2.
                result.Add(Pathfinding.AstarMath.CubicBezier(p0, p1, p3, p2, j / (float)pointsPerCurve));
            }
        }

        result.Add(_path[_path.Count - 1]);
        return result;
    }

    /// <summary>
    /// After 0.2 s it loops until stopped. The texture's x scale runs as 1/scale while scale grows
    /// from 0.001 to 1 (about 2 s), then follows scale down from 1 to 0 (about 0.67 s).
    /// </summary>
    IEnumerator DrawerShow()
    {
        Material targetMaterial = LineDrawer.material;
        targetMaterial.mainTextureScale = Vector2.zero;
        targetMaterial.mainTextureOffset = Vector2.zero;
        yield return new WaitForSeconds(0.2f);
        while (true)
        {
            float scale = 0.001f;
            while (scale < 1)
            {
                scale = Mathf.Min(1f, scale + (Time.deltaTime * 0.5f));
                targetMaterial.mainTextureScale = new Vector2(1f / scale, 1f);
                yield return null;
            }
            scale = 1f;
            while (scale > 0)
            {
                scale = Mathf.Max(0, scale - (Time.deltaTime * 1.5f));
                targetMaterial.mainTextureScale = new Vector2(scale, 1f);
                yield return null;
            }
        }
    }

    void OnScrollBegin()
    {
        if (!_WindowssHelper.IsManualCloseOnly(Settings)) Close();
    }

    protected virtual void AfterInit()
    {
    }

    /// <summary>
    /// A production start or finish on any subscribed target empties the collected list.
    /// </summary>
    protected virtual void OnProduceBegin(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {
        CollectedItem.Clear();
    }

    protected virtual void OnProduceEnd(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {
        CollectedItem.Clear();
    }

    /// <summary>
    /// Filled by SetUIInfo. A null field means that part is not shown.
    /// </summary>
    protected class FeedUIResult
    {
        [CanBeNull] public Sprite HarvestSprite;
        [CanBeNull] public List<ItemCraftData> Receipes;
        [CanBeNull] public ComponentJobQueueData ProgressbarTarget;
    }

    /// <summary>
    /// Rebuilds the item pool each time. Unless _noclose is set, the window closes when there is
    /// neither a harvest sprite nor a recipe list.
    /// </summary>
    protected virtual void UpdateUI(bool _noclose = false)
    {
        RecieptItems.Clear();
        FeedUIResult info = new FeedUIResult();
        SetUIInfo(ref info);
        if(info.HarvestSprite!=null) InitBasket(info.HarvestSprite);
        if(info.Receipes!=null) InitReciept(info.Receipes);
        if (!_noclose)
        {
            if (info.HarvestSprite == null && info.Receipes == null) Close();
        }

        if (info.ProgressbarTarget != null)
        {
            var progressbar = GetElement<UIProgressInterface>();
            // When this window is already open, the progress bar opens with Popup and Secondary
            // added, and its settings are put back right after.
            if (IsOpened)
            {
                var lastSettings = progressbar.Settings;
                progressbar.Settings = lastSettings | WindowSettings.Popup | WindowSettings.Secondary;
                progressbar.Open(info.ProgressbarTarget.Entity);
                progressbar.Settings = lastSettings;
            }
            else progressbar.Open(info.ProgressbarTarget.Entity);
        }
    }

    /// <summary>
    /// A single recipe that has components shows its first component instead of the result item.
    /// Every element prefers the custom icon from GetSawingIcon, and counts come from the player's
    /// inventory.
    /// </summary>
    protected virtual void InitReciept(List<ItemCraftData> _reciept)
    {
        getRecieptItems.Clear();
        SetAxis(_reciept.Count > 2);
        int i = -1;
        foreach (ItemCraftData data in _reciept)
        {
            var dragItem = RecieptItems.getElement(++i, true).GetComponent<DragItemPrefab>();
            var sawingIcon = GetSawingIcon(target);
            if (data.Components.Count > 0 && _reciept.Count == 1)
            {
                var icon = data.Components.Count <= 0 ? data.Item.Data.icon : data.Components[0].Data.icon;
                int id = data.Components.Count <= 0 ? data.Item.id : data.Components[0].id;
                dragItem.Init(sawingIcon ?? icon, target.EntityData.Category, Player.Current.Items.ItemCount(id), id, false);
            }
            else
            {
                var icon = data.Item.Data.icon;
                int id = data.Item.id;
                dragItem.Init(sawingIcon ?? icon, target.EntityData.Category, Player.Current.Items.ItemCount(id), id, false);
            }
        }
        EntityCategory category = target.EntityData.Category;
        // Factories also raise OnProducerDragStart with the target.
        if (category == EntityCategory.Factory)
        {
            Extensions.Execute(UIEventManager.OnProducerDragStart, target);
        }
    }

    protected virtual void InitBasket(Sprite _spr)
    {
        // The harvest item always uses pool element 0.
        var dragItem = RecieptItems.getElement(0, true).GetComponent<DragItemPrefab>();
        EntityCategory category = target.EntityData.Category;
        dragItem.Init(_spr, category, false, true);
    }

    private void Unsubscribe()
    {
        // Needs both arrays. Init nulls them after unsubscribing, so a second call does nothing.
        if (targets == null || targetJobs == null) return;
        foreach (var component in targetJobs)
        {
            if (component == null) continue;
            component.OnProduceBegin -= OnProduceBegin;
            component.OnProduceFinish -= OnProduceEnd;
        }
    }

    private EntityBase _openTarget;

    public override bool Open(EntityBase _entity)
    {
        // The entity is stored before the level check because OnOpen passes it to Init.
        _openTarget = _entity;
        if (!GotEnableReceipe(_entity)) return false;
        return Open();
    }

    /// <summary>
    /// Animal and Factory entities read recipes from their job-queue component. Yard entities read
    /// them from their unit type's settings. If the lowest recipe level is above the player's
    /// level, a soaring text shows that level and opening is refused. Other categories always pass.
    /// </summary>
    static bool GotEnableReceipe(EntityBase _entity)
    {
        ItemCraftData minRecipe = null;
        List<ItemCraftData> list = null;
        switch (_entity.EntityData.Category)
        {
            case EntityCategory.Animal:
            case EntityCategory.Factory:
                list = _entity.GetData<ComponentJobQueueData>().Settings.RecipeList;
                minRecipe = list.First();
                foreach (var t in list)
                {
                    if (minRecipe.Level > t.Level) minRecipe = t;
                }
                break;
            case EntityCategory.Yard:
                list = ((EntityYard) _entity).UnitType.GetSettings<ComponentJobQueueSettings>().RecipeList;
                minRecipe = list.First();
                foreach (var t in list)
                {
                    if (minRecipe.Level > t.Level) minRecipe = t;
                }
                break;
        }
        if (minRecipe != null && (minRecipe.Level) > Player.Current.level)
        {
            SoaringText.instance.Init(minRecipe.Level, 0f);
            return false;
        }
        return true;
    }

    public override void OnOpen()
    {
        CurrentFeedWindow = this;
        Init(_openTarget);

        // Removing the handlers before adding them keeps a reopen from subscribing twice.
        UIEventManager.onReciepeDragStart -= ReciepeDragStart;
        UIEventManager.onReciepeDragEnd -= ReciepeDragEnd;
        UIEventManager.onReciepeDragStart += ReciepeDragStart;
        UIEventManager.onReciepeDragEnd += ReciepeDragEnd;
        if (AutoZoomIn)
        {
            originalZoom = GameCamera.instance.zoom;
            GameCamera.instance.Zoom(GameCamera.ZoomLevel.Min,false);
        }
    }

    private void RefreshUI()
    {
        UpdateUI(false);
    }

    private float originalZoom = 0f;

    public override void OnClose()
    {
        if (LineDrawer != null)
        {
            LineDrawer.enabled = false;
            StopCoroutine("DrawerShow");
        }
        var childrens = GetComponentsInChildren<DragItemPrefab>();
        for (int i = 0; i < childrens.Length; i++)
        {
			// Items still being dragged get OnEndDrag(null) so the drag finishes. The rest are
			// hidden.
			if (!childrens [i].isDrug) childrens [i].gameObject.SetActive (false);
			else childrens[i].OnEndDrag(null);
        }
        isCollected = false;
        GetElement<UIProgressInterface>().Close();
        CurrentFeedWindow = null;
        GameCamera.OnScrollBegin -= OnScrollBegin;
        UIEventManager.onReciepeDragStart -= ReciepeDragStart;
        UIEventManager.onReciepeDragEnd -= ReciepeDragEnd;
        // Raised after this window unsubscribes, so other listeners finish any drag state without
        // calling back into this window.
        if(UIEventManager.onReciepeDragEnd!=null)UIEventManager.onReciepeDragEnd();
        this.Unsubscribe();
        if(AutoZoomIn)
        GameCamera.instance.Zoom(originalZoom, false);
    }

    protected void StartAnim()
    {
        if (arrowAnimation == null) return;
        arrowAnimation.CrossFade("Start", 0f);
        // StopAllCoroutines also stops DragHandlerRoutine and DrawerShow on this object.
        StopAllCoroutines();
        gameObject.SetActive(true);
        StartCoroutine(UpdateAnimation());
    }

    /// <summary>
    /// Replays the arrow every animDelay seconds until the coroutines are stopped.
    /// </summary>
    IEnumerator UpdateAnimation()
    {
        while (true)
        {
            yield return new WaitForSeconds(animDelay);
            arrowAnimation.CrossFade("Start", 0f);
        }
    }

    /// <summary>
    /// Returns the array itself. It is null before Init or after a rejected entity.
    /// </summary>
    public EntityBase[] GetTargets()
    {
        return targets;
    }
}
