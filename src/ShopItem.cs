/*
 * A pooled scroll-list entry showing one buyable entity in the shop, which can be dragged out of
 * the list to start buying it. The pooled panel assigns Data, either an Info or a ShopItemInfo.
 * OnShow turns an Info into a ShopItemInfo snapshot and calls Init. Init resets the visuals with
 * ClearAll, then shows either the price and count (SetItemDescription) or why the entity cannot be
 * bought (CanNotBuy). Dragging an active item right past a quarter of the screen width records
 * lastBought, starts placement and closes the shop window; other drag input goes to the parent
 * ScrollRect. A static handler on EntityBuilder.OnGlobalConfirm reopens the shop for the same
 * entity once it is built, guarded by the static openShop flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class ShopItem : GUIItem, IDragHandler, IEndDragHandler, IBeginDragHandler, IPointerClickHandler, IPooledScrollPanelItem
{
    /// <summary>
    /// Payload the pooled panel hands over through Data; Pump asks OnShow to play the level text
    /// and scale pulse after drawing.
    /// </summary>
    public class InfoBase
    {
        public DatabaseEntry Data;
        public bool Pump;

        public InfoBase() { }

        public InfoBase(DatabaseEntry _data, bool _pump = false)
        {
            Data = _data;
            Pump = _pump;
        }
    }

    public class Info : InfoBase
    {
        public bool FromStorage;
        public int Count = -1;

        public Info(DatabaseEntry _data, bool Pump = false)
            : base(_data, Pump)
        { }
    }

    /// <summary>
    /// Snapshot of display data computed once at construction; OnShow stores it back into data, so
    /// later shows of the same pooled payload skip recomputing name, packs and the buy check.
    /// </summary>
    private class ShopItemInfo : InfoBase
    {
        public string Name;
        public EntityBuildData Pack, FinalPack;
        public bool InfoButtonActive;
        public EntityData.CanBuyInfo Buyable;

        public ShopItemInfo(EntityData _data) :
            base(_data)
        {
            Name = _data.name.CapitalLocalize();
            Pack = _data.GetPack();
            FinalPack = _data.GetPackLast();
            // Only Decoration entities lose the info button here; Init can also hide it for
            // unbuyable Clickers.
            InfoButtonActive = !(_data.Category == Mimenia.SDK.Entities.EntityCategory.Decoration);
            Buyable = _data.Buyable();
        }

        /// <summary>
        /// Hides the base field with a typed view; the getter yields null if the base holds a
        /// DatabaseEntry that is not EntityData.
        /// </summary>
        new public EntityData Data
        {
            get { return base.Data as EntityData; }
            set { base.Data = value; }
        }
    }


    #region Fields

    [SerializeField]
    private Image image;
    [SerializeField]
    private GameObject newBuildingImage;
    [SerializeField]
    private Text priceText;
    [SerializeField]
    private Image coinImage;

    [SerializeField]
    private Text countText;

    [SerializeField]
    private Text nameText;
    [SerializeField]
    private Text descriptionText;
    [SerializeField]
    private Button infoButton;
    [SerializeField]
    private Text saledText;
    [SerializeField]
    private SpriteToggle bg;
    [SerializeField]
    private Text profitText;
    [SerializeField]
    private Text bonusText;
    [SerializeField]
    private Text timeText;

    [SerializeField]
    private ShopHint shopHint;

    /// <summary>
    /// Created in Awake rather than serialized, so it always targets dragger.
    /// </summary>
    private TweenScaleMulti tweener;
    [SerializeField]
    private Transform dragger;
    private ScrollRect scroller;

    private bool _active;
    /// <summary>
    /// Set only by OnBeginDrag; OnDrag and OnEndDrag do nothing unless it is set.
    /// </summary>
    private bool IsDragging;
    /// <summary>
    /// When non-null, a drag past the threshold calls this instead of starting a purchase; ClearAll
    /// nulls it on every Init.
    /// </summary>
    private Action _openTabs;



    #endregion

    #region Properties

    /// <summary>
    /// Static and shared by all items: set when a drag starts a purchase and matched by the built
    /// handler to reopen the shop.
    /// </summary>
    public static EntityData lastBought = null;

    #endregion

    /// <summary>
    /// Runs once per type, so the static handler is subscribed a single time no matter how many
    /// items are pooled.
    /// </summary>
    static ShopItem()
    {
        EntityBuilder.OnGlobalConfirm += EntityBuilder_OnGlobalBuilt;
    }

    /// <summary>
    /// False when the player already has this entity in storage; the price and coin are then hidden
    /// and StartBuy receives false.
    /// </summary>
    private bool takeMoney = true;

    Boolean Active
    {
        get
        {
            return _active;
        }
        set
        {
            _active = value;
            // Inactive items render grayscale; active ones use the normal UI material.
            image.material = value == false ? Materials.Get(MaterialType.GrayscalePost) : Materials.Get(MaterialType.UIPostDraw);
        }
    }


    #region Init

    private void SetDiscriptionInfoList()
    {

        shopHint.Init(entity);

    }

    /// <summary>
    /// Shows the price and owned count; for example, 3 owned with a final pack maxSelfCount of 5
    /// shows "3/5". The count is hidden when there is no final pack or its maxSelfCount is 0.
    /// </summary>
    private void SetItemDescription(ShopItemInfo _info)
    {

        var price = entity.Price();

        coinImage.enabled = takeMoney;
        priceText.enabled = takeMoney;
        priceText.text = price.Count.ToString();
        // Keeps the previous coin sprite when the price names no resource.
        coinImage.sprite = price.Data != null ? price.Data.icon : coinImage.sprite;

        newBuildingImage.SetActive(Mimenia.SDK.Player.Current.IsNewBuilding(_info.Data.id));
        var cnt = Mimenia.SDK.Player.Current.Entities.GetEntities(entity).Count;

        
        if (_info.FinalPack != null)
        {
            if (_info.FinalPack.maxSelfCount > 0)
            {
                countText.text = cnt + "/" + _info.FinalPack.maxSelfCount;
                countText.enabled = true;
            }
            else
            {
                countText.enabled = false;
            }
        }
        else
        {
            countText.enabled = false;
        }
    }

    /// <summary>
    /// Shows "sold out" when there is no last shop pack, or when the failure is level or limit
    /// while the player is already at or above that pack's level. For example, last pack level 10
    /// and player level 12 with the limit reached gives the sold-out text; at player level 5 it
    /// shows the insufficient-level text formatted with the final pack's level.
    /// </summary>
    private void CanNotBuy(ShopItemInfo _info)
    {
        
        countText.enabled = false;
        EntityBuildData entityBuildData = _info.Data.shopPacks.Last(null);
        if (entityBuildData == null)
            Debug.LogError( $"Shop pack for {_info.Data} does not exists");
        
        if (entityBuildData == null || (_info.Buyable.Type.CheckFlag(EntityData.CanBuyResult.FailInsufficientLevel | EntityData.CanBuyResult.FailLimitReached)&& entityBuildData.level <= Mimenia.SDK.Player.Current.level))
        {
            infoButton.gameObject.SetActive(false);
            saledText.enabled = true;
            priceText.enabled = false;
            coinImage.enabled = false;
            saledText.text = string.Format(EntityData.CanBuyResult.FailLimitReached.ToString().Localize());
        }
        else
        {
            string curLevels = string.Empty;
            string description = string.Empty;

            if (_info.Buyable.Type.CheckFlag(EntityData.CanBuyResult.FailInsufficientLevel | EntityData.CanBuyResult.FailLimitReached))
            {
                curLevels = (_info.FinalPack ?? entityBuildData).level.ToString();
                description = EntityData.CanBuyResult.FailInsufficientLevel.ToString().Localize();
            }
            
            // For other failures, the level comes from the first shop pack (or "1" if it is
            // missing). Buyable.Message is split on commas, each part is localized and the parts
            // are joined with spaces, giving a format string whose {0} is that level.
            if (curLevels == string.Empty)
            {
                EntityBuildData firstPack = _info.Data.shopPacks.First(null);
                
                if (firstPack == null)
                {
                    Debug.LogError("First pack for " + _info.Data + " is null!");
                    curLevels = "1";
                }
                else
                    curLevels = firstPack.level.ToString();

                description = _info.Buyable.Message;

                var messages = description.Split( new []{ ','});
                description = string.Empty;
                foreach (var message in messages)
                    description += message.Localize() + " ";
            }

            priceText.enabled = false;
            coinImage.enabled = false;

            descriptionText.enabled = true;
            descriptionText.text = string.Format(description, curLevels);
        }
    }



    /// <summary>
    /// Resets state left by the previous entity on this pooled object. The price text and coin end
    /// up enabled; SetItemDescription or CanNotBuy then decides whether they stay visible.
    /// </summary>
    void ClearAll()
    {
        shopHint.Hide();
        descriptionText.enabled = false;
        _openTabs = null;
        priceText.enabled = false;
        coinImage.enabled = false;
        newBuildingImage.SetActive(false);

        image.material = Materials.Get(MaterialType.UIPostDraw);
        priceText.enabled = true;
        coinImage.enabled = true;

        saledText.enabled = false;
    }



    #region Public methods


    #region Private

    /// <summary>
    /// Order matters: entity and takeMoney are set before ClearAll, and ClearAll runs before the
    /// buyable or unbuyable branch overrides the visibility it reset.
    /// </summary>
    private void Init(ShopItemInfo _info)
    {
        
        entity = _info.Data;

        takeMoney = true;

        var existEntities = Mimenia.SDK.Player.Current.Entities.GetEntitiesInStorage(entity.id);
        if (existEntities != null && existEntities.Count > 0)
            takeMoney = false;

        image.sprite = entity.icon;
        nameText.text = _info.Name;

        ClearAll();

        if (_info.InfoButtonActive == false || (_info.Data.Category == Mimenia.SDK.Entities.EntityCategory.Clicker && _info.Buyable.Type != EntityData.CanBuyResult.Success))
        {
            infoButton.gameObject.SetActive(false);
        }
        else
        {
            infoButton.gameObject.SetActive(true);
            // The pooled item is re-initialised many times, so old listeners are cleared to keep
            // one click from firing several handlers.
            infoButton.onClick.RemoveAllListeners();
            infoButton.onClick.AddListener(delegate
            {
                ShowInfo(() => { Init(_info); });
            });
        }
        
        profitText.transform.parent.gameObject.SetActive(false);

        var buy = _info.Buyable;

        // Only a Success result makes the item active, which controls the grayscale material, both
        // background toggles and whether dragging can buy.
        Active = buy == EntityData.CanBuyResult.Success;
        
        // The price background toggle is optional; it is skipped when the price text's parent has
        // no SpriteToggle.
        SpriteToggle priceBg = priceText.transform.parent.GetComponent<SpriteToggle>();
        if (priceBg != null)
            priceBg.Active = Active;

        bg.Active = Active;
        if (buy == EntityData.CanBuyResult.Success)
        {
            SetItemDescription(_info);
            return;
        }

        CanNotBuy(_info);
    }

    /// <summary>
    /// Builds a fresh snapshot, so the buy state and count reflect the player's current data.
    /// </summary>
    public void Init(EntityData ent)
    {
        Init(new ShopItemInfo(ent));
    }



    #endregion

    #endregion



    #endregion

    public EntityData entity { get; protected set; }
    public System.Int32 ItemId { get; protected set; }

    #region Unity's methods

    /// <summary>
    /// Pop-in tween: scale runs from 0.1 to 1.1 and then to 1, over 0.2 seconds.
    /// </summary>
    void Awake()
    {
        tweener = dragger.gameObject.AddComponent<TweenScaleMulti>();
        tweener.Stages = new[] { Vector3.one * 0.1f, Vector3.one * 1.1f, Vector3.one };
        tweener.duration = 0.2f;
    }

    /// <summary>
    /// Replays on each enable, so a reused pooled item pops in again.
    /// </summary>
    void OnEnable()
    {
        tweener.ResetToBeginning();
        tweener.PlayForward();
    }
    #endregion
    /// <summary>
    /// Looks up the parent ScrollRect on first use and caches it.
    /// </summary>
    private ScrollRect Scroller
    {
        get
        {
            if (scroller == null)
                scroller = GetComponentInParent<ScrollRect>();

            return scroller;
        }
    }

    #region Interfaces

    public void OnBeginDrag(PointerEventData eventData)
    {
        IsDragging = true;
        Scroller.OnBeginDrag(eventData);
    }

    /// <summary>
    /// Does nothing unless a drag purchase set lastBought. A BlockUI restriction clears it instead.
    /// The shop reopens only when the built entity's data matches lastBought.
    /// </summary>
    private static void EntityBuilder_OnGlobalBuilt(Mimenia.SDK.Entities.EntityBase entityBase, bool built)
    {
        if (ShopItem.lastBought == null)
            return;

        if (GameCamera.GetRestrictions().CheckFlag(Mimenia.SDK.GUI.GUIRestriction.BlockUI))
        {
            ShopItem.lastBought = null;
            return;
        }

        if (built && ShopItem.lastBought == entityBase.EntityData)
            ShopItem.OpenShop(entityBase.EntityData);
    }

    /// <summary>
    /// Inactive items, or blocked UI outside this object, only scroll the list. Otherwise the list
    /// scrolls and the dragger also follows the pointer's offset from the press point.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
        if (!IsDragging)
            return;

        ShopWindow.instance.HideAllHint();

        if (!Active || (GameCamera.GetRestrictions().CheckFlag(Mimenia.SDK.GUI.GUIRestriction.BlockUI) && GameCamera.CheckUINoChild(this.gameObject)))
        {
            Scroller.OnDrag(eventData);
            return;
        }
        
        if (DragReturnCoroutine != null)
        {
            StopCoroutine(DragReturnCoroutine);
            DragReturnCoroutine = null;
        }

        Scroller.OnDrag(eventData);
        dragger.localPosition = new Vector2(eventData.position.x - eventData.pressPosition.x, eventData.position.y - eventData.pressPosition.y);
        {
            var eventDataPosition = eventData.position;
            // Compares the absolute pointer x, not the drag offset: on a 1920-pixel-wide screen,
            // buying starts once the pointer passes 480 pixels.
            if (eventDataPosition.x / Screen.width > popTreshold)
            {
                // Re-arms OpenShop so the next build confirmation can reopen the shop once.
                openShop = false;
                // Ending the drag here clears IsDragging, so further drag events for this gesture
                // are ignored.
                OnEndDrag(eventData);
                dragger.localPosition = Vector3.zero;
                if (_openTabs != null)
                {
                    _openTabs();
                    return;
                }

                ShopItem.lastBought = this.entity;
                if (entity.Category == Mimenia.SDK.Entities.EntityCategory.Road)
                    EntityRoadBuilder.CreateDraggable(this.entity);
                else
                    UIConfirmBuyEntity.instance.StartBuy(entity, takeMoney);

                Mimenia.SDK.GUI.GUIManager.Instance.GetWindow<ShopWindow>().Close();
            }
            else
            {
                // Damps the visual offset: an x offset of 100 becomes 100^0.65 × 2, about 39.9,
                // and a y offset of 50 becomes 5.
                dragger.localPosition = new Vector3(
                                        Mathf.Pow(Mathf.Abs(dragger.localPosition.x), 0.65f) * Mathf.Sign(dragger.localPosition.x) * dragDelta.x,
                                        dragger.localPosition.y * dragDelta.y
                                        );
            }
        }
    }

    static readonly Vector2 dragDelta = new Vector2(2f, 0.1f);
    const float popTreshold = 0.25f;
    /// <summary>
    /// Static guard: after one reopen, further build confirmations are ignored until a new drag
    /// purchase resets it.
    /// </summary>
    private static Boolean openShop = false;

    /// <summary>
    /// Opens the shop only if the entity is still buyable; otherwise openShop stays unchanged.
    /// </summary>
    public static void OpenShop(EntityData _entity)
    {
        if (openShop)
            return;

        var buy = _entity.Buyable();
        if (buy == EntityData.CanBuyResult.Success)
        {
            openShop = true;
            ShopWindow.Show(_entity);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!IsDragging)
            return;

        Scroller.OnEndDrag(eventData);
        IsDragging = false;
        // Only active items snap back; a return already running is not restarted.
        if (Active && DragReturnCoroutine == null)
        {
            DragReturnCoroutine = StartCoroutine(DragReturn());
        }
    }

    private Coroutine DragReturnCoroutine;
    /// <summary>
    /// Shrinks the offset to a tenth each frame; a 100-unit offset takes about four frames before
    /// it snaps to zero.
    /// </summary>
    IEnumerator DragReturn()
    {
        while (dragger.localPosition.magnitude > 0.1f)
        {
            dragger.localPosition = dragger.localPosition * 0.1f;
            yield return null;
        }
        dragger.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Shows the hint with what the building makes; HideHint closes it and redraws the entry.
    /// </summary>
    private void ShowInfo(Action _onHide)
    {
        SetDiscriptionInfoList();
    }

    public void HideHint()
    {
        shopHint.gameObject.SetActive(false);
        // Rebuilds the snapshot from entity, so the redrawn entry reflects the current buy state.
        Init(entity);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Only hides the badge on this entry; the shown code does not change the player's
        // new-building state here.
        newBuildingImage.SetActive(false);
    }

    #endregion

    #region IPooledScrollPanelItem

    ShopItem.InfoBase data;
    public object Data
    {
        get { return data; }
        // The cast throws if the panel assigns anything that is not an InfoBase.
        set { data = (InfoBase)value; }
    }

    GameObject IPooledScrollPanelItem.gameObject
    {
        get { return gameObject; }
    }

    Transform IPooledScrollPanelItem.transform
    {
        get { return transform; }
    }

    public void OnShow()
    {
        // A ShopItemInfo is already a snapshot and is drawn directly without recomputing.
        if (data is ShopItem.ShopItemInfo)
        {
            Init(data as ShopItem.ShopItemInfo);
            return;
        }

        var info = data as ShopItem.Info;
        if (info != null)
        {
            // Replaces the payload with a snapshot, so the pooled data is converted only once.
            data = new ShopItem.ShopItemInfo(info.Data as EntityData);
            Init(data as ShopItem.ShopItemInfo);

            if (info.Pump)
            {
                ShowAnimation();
            }
        }
    }

    public void OnHide()
    {
    }

    /// <summary>
    /// On a level or limit failure, finds the first shop pack whose maxSelfCount exceeds the owned
    /// count and shows that pack's level as soaring text. For example, with 2 owned and packs
    /// (level 3, max 2) and (level 6, max 4), it shows 6. A pulse follows in every case.
    /// </summary>
    public void ShowAnimation()
    {
        int curLevel = 0;
        var buy = entity.CanBuy(Mimenia.SDK.Player.Current);
        if (buy.Type.CheckFlag(EntityData.CanBuyResult.FailLimitReached) || buy.Type.CheckFlag(EntityData.CanBuyResult.FailInsufficientLevel))
        {
            foreach (EntityBuildData pack in entity.shopPacks)
            {
                if (Mimenia.SDK.Player.Current.Entities.GetEntities(entity).Count < pack.maxSelfCount)
                {
                    curLevel = pack.level;
                    break;
                }
            }
        }

        if (curLevel > 0)
            SoaringText.instance.Init(curLevel, 0f);

        StartCoroutine(Wait());
    }

    IEnumerator Wait()
    {
        // After half a second, the scale pulses 1 → 0.95 → 1.1 → 1 over another half second.
        yield return new WaitForSeconds(0.5f);
        TweenScaleMulti.Begin(gameObject, 0.5f, Vector3.one, new Vector3(0.95f, 0.95f, 1), new Vector3(1.1f, 1.1f, 1), Vector3.one);
    }
    #endregion
}
