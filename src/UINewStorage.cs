/*
 * Drives a storage window that lists one of the current player's storages, split into category
 * tabs, with a fill bar and arrows to step through the player's storages. The static TargetStorage
 * is set by Show or GetItem before the window opens, and OnOpen, the tab handlers and the
 * animation coroutines all read it. Each category change rebuilds the tabs, then fills the shared
 * list with matching entities on one coroutine and matching items on another. OnClose records the
 * storage's amount in lastFill, so the next visit animates the bar from that old amount to the new
 * one.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using System.Collections.Generic;
using System;
using Mimenia.SDK.Entities;
using JetBrains.Annotations;
using Storage = Mimenia.SDK.Items.PlayerItems.Storage;

public class UINewStorage : WindowBase {
    /// <summary>
    /// The selected value is pushed to storeModeSwitch as a byte through the Mode setter, so the
    /// order of these members matters.
    /// </summary>
    public enum StorageMode : byte {
        Browsing,
        Selecting
    }

    [SerializeField] private Button closeButton;
    [SerializeField] private Button extendButton;
    [SerializeField] private GUIList items;
    [SerializeField] private GroupLayoutPool tabs;
    [SerializeField] UIValueSlider progressBar;

    [Header("Tabs")]
    [SerializeField] private Sprite[] tabImagesStart = new Sprite[0];
    [SerializeField] private Sprite[] tabImagesEnd = new Sprite[0];

    [Header("Store switch")]
    [SerializeField] private Button leftButton;
    [SerializeField] private Button rightButton;
    [SerializeField] private Text storeName;
    [SerializeField] private Image storeIcon;
    [SerializeField] private Sprite tabImageMid;

    [Header("Mode")] [SerializeField] EntityModeSwitcher storeModeSwitch;
    
    StorageMode mode;
    public StorageMode Mode {
        get { return mode; }
        private set {
            mode = value;
            storeModeSwitch.Mode = (byte) value;
        }
    }

	[SerializeField] private StorageCategories[] Categories;

    /// <summary>
    /// Fill amount last shown per storage. It is seeded with the current amount on a first visit
    /// and updated on close, so the bar animates only changes made while the window was shut.
    /// </summary>
    private Dictionary<Storage, int> lastFill = new Dictionary<Storage, int>();

    /// <summary>
    /// Read by OnOpen and by every refresh, so it must be non-null while the window is open;
    /// OnClose resets it to null.
    /// </summary>
    [CanBeNull] public static Storage TargetStorage;
    private StorageCategories currentCategory;
    private Coroutine loadItemRoutine;
    private Coroutine loadEntityRoutine;
    /// <summary>
    /// First list slot free for items, equal to the number of distinct entities shown above them.
    /// </summary>
    private int itemSlotOffset;

    protected override void Awake() {
        extendButton.onClick.AddListener(ExtendStorage);
        int maxItemCat = ~( 1 << Enum.GetValues(typeof(ItemCategory)).Length);
        int maxEntityCat = ~( 1 << Enum.GetValues(typeof(EntityCategory)).Length);
        // The tag bound keeps only bits below the tag count, e.g. 3 tags gives ~(-1 << 3) = 7, so
        // filter tag masks cannot name tags that do not exist.
        int maxItemTag = ~(-1 << ItemDatabase.instance.Tags.Length);
        foreach ( StorageCategories cat in Categories ) {
            foreach ( StorageCategories.Filter f in cat.Filters ) {
                f.ItemFilter &= maxItemCat;
                f.EntityFilter &= maxEntityCat;
                f.ItemTagInclude &= maxItemTag;
                f.ItemTagExclude &= maxItemTag;
            }
        }
        base.Awake();
    }

    void ExtendStorage() {
        Storage oldStorage = TargetStorage;
        Close();
        UIExtendStorageInterface.Show(oldStorage);
    }

    /// <summary>
    /// Indexes outside the player's storage array are ignored, so the arrows cannot step past
    /// either end.
    /// </summary>
    void SwitchStorage( int pStorNo ) {
        if (pStorNo >= 0 && pStorNo < Player.Current.Items.Storages.Length) {
            TargetStorage = Player.Current.Items.Storages[pStorNo];

            int lastFillAmount;
            if ( !lastFill.TryGetValue(TargetStorage, out lastFillAmount) ) {
                lastFillAmount = TargetStorage.CurrentAmount;
                lastFill[TargetStorage] = lastFillAmount;
            }
            int oldMaxFill = TargetStorage.Size;
            storeName.text = TargetStorage.StorageName.Text;
            storeIcon.sprite = TargetStorage.StorageIcon;

            ChangeCategory();

            // Integer rescale of the cached fill by current size over the size read before the
            // refresh; with both at 100, a cached 30 stays 30.
            lastFillAmount = lastFillAmount * TargetStorage.Size / oldMaxFill ;
            progressBar.SetWithoutAnimation(lastFillAmount, TargetStorage.Size);

            ShowFillAnimation(lastFillAmount, TargetStorage.CurrentAmount);

            RefreshStorageSwitchButtons();

            // The icon group sits at x 140 when the left arrow is visible and at x -140 when it is
            // hidden.
            storeIcon.transform.parent.localPosition = leftButton.gameObject.activeSelf ? new Vector3(140, 0) : new Vector3(-140, 0);
        }
    }
    
    /// <summary>
    /// Raised through the static TabItem.onClick subscribed in OnEnable; pCatNo is an index into
    /// Categories, not a visible tab position.
    /// </summary>
    void OnTabClick( int pCatNo ) {
		currentCategory = Categories[pCatNo];
		FillTabs(pCatNo);
        FillItems();
    }

	public void ChangeCategory( StorageCategories _cat = null ) {
	    if ( _cat == null ) {
            foreach ( StorageCategories cat in Categories ) {
                foreach ( StorageCategories.Filter f in cat.Filters ) {
                    // The first category with any filter whose item mask overlaps the storage's
                    // CategoryMask is chosen when no category is passed.
                    if ((TargetStorage.CategoryMask & f.ItemFilter) > 0) {
                        _cat = cat;
                        break;
                    }
                }
                if ( _cat != null )
                    break;
            }
        }
		currentCategory = _cat;
	    FillTabs(Array.IndexOf(Categories, currentCategory));
        FillItems();
	}

	private void FillTabs( int pTabNo ) {
        int index = 0;
        int tabCount = 0;
        tabs.gameObject.SetActive(true);
	    foreach ( StorageCategories cat in Categories ) {
            bool containsFilter = false;
            foreach ( StorageCategories.Filter f in cat.Filters ) {
	            if ((TargetStorage.CategoryMask & f.ItemFilter) > 0) {
	                containsFilter = true;
	                break;
	            }
	        }
            if (containsFilter) {
                var obj = tabs.getElement(tabCount, true, false).GetComponent<TabItem>();
	            obj.gameObject.SetActive(true);
				// Each tab gets its index in Categories, while tabCount packs visible tabs
				// together, so hidden categories leave no gaps in the row.
				obj.Init(cat.Icon, cat.Name, index == pTabNo, index);
                ++tabCount;
            }
			++index;
		}
        
        // A single tab is hidden, since there is nothing to switch between.
        tabs.gameObject.SetActive(tabCount > 1);
        //	disable any extra tabs
        for ( int i = tabCount; i < index; i++ ) {
	        var element = tabs.getElement(i, false, true);
            if ( element != null ) {
                element.gameObject.SetActive(false);
            } else {
                break;
            }
        }

        // The left floor(n/2) tabs take start sprites by position, the right ones take end sprites
        // counted from the right edge, and only an odd middle tab takes tabImageMid. With 5 tabs:
        // 0 and 1 take start[0] and start[1], 2 takes the mid sprite, and 3 and 4 take end[1] and
        // end[0].
        float half = tabCount / 2f;
        int leftHead = Mathf.FloorToInt(half);
        int rightHead = Mathf.CeilToInt(half);
	    for ( int i = 0; i < tabCount; i++ ) {
	        var tab = tabs.getElement(i, false, false).GetComponent<TabItem>();
	        var im = i < leftHead ? tabImagesStart.Get(i, tabImageMid) : 
                i >= rightHead ? tabImagesEnd.Get(tabCount - i - 1, tabImageMid) :
                tabImageMid;
	        tab.tabImage.sprite = im;
	    }
    }
    
	private void FillItems() {
        items.Clear(0);
		List<EntityData> lEntities = new List<EntityData>();
	    // An entity counts when its category bit is set in the EntityFilter of any filter of the
	    // current category.
	    lEntities.AddRange(
	        Player.Current.Entities.GetEntitiesInStorage(
	            delegate( EntityData _e ) {
	                return Array.FindIndex(currentCategory.Filters,
	                    _flt => (_flt.EntityFilter & (1 << (byte) _e.Category)) > 0) >= 0;
	            }
	        )
	    );
	    
        // Entities load on their own coroutine and take the first list slots. The item
        // coroutine below starts after the last entity slot.
        itemSlotOffset = 0;
        if (lEntities.Count > 0) { // load entities
            this.StartCoroutine(LoadEntitiesCoroutine(lEntities), ref loadEntityRoutine);
        } else if ( loadEntityRoutine != null ) {
            StopCoroutine(loadEntityRoutine);
            loadEntityRoutine = null;
        }
	    
        var lItems = new List<Item>();
            
	    // An item is kept on the first filter that accepts it. Its category bit must be in
	    // ItemFilter. Unless it is untagged and the filter sets IncludeUntagged, it must share a
	    // tag with ItemTagInclude and none with ItemTagExclude. Untagged items fail the include
	    // test when IncludeUntagged is false.
	    foreach (var lItem in TargetStorage.GetItems()) {
	        bool include = false;
	        foreach ( StorageCategories.Filter f in currentCategory.Filters ) {
	            if ( (f.ItemFilter & (1 << (byte) lItem.Data.Category)) == 0 )
	                continue;
	            
	            int tags = lItem.Data.TagMask;
	            if ( tags != 0 || !f.IncludeUntagged ) {
	                if ( (tags & f.ItemTagInclude) <= 0 )
	                    continue;
	                if ( (tags & f.ItemTagExclude) != 0 )
	                    continue;
	            }
	            include = true;
	            break;
	        }
	            
            if (include) {
                lItems.Add(lItem);
            }
        }
        
        this.StartCoroutine(LoadItemCoroutine(lItems), ref loadItemRoutine);
    }

    IEnumerator LoadItemCoroutine(IList<Item> itemsArray) {
        // The offset is read once at start, so later entity loads do not move items already
        // placed.
        int offset = itemSlotOffset;
        for( int i = 0; i < itemsArray.Count; ++i ) {
            var lItem = itemsArray[i];
            var lCount = (int)lItem.Count;
            if ( lCount > 0 ) {
                // Items with a zero count get no slot, but the slot index still advances with i.
                var guiItem = items.getElement(i + offset, true) as StorageItem;
                guiItem.Init(lItem);
            }

            // The delay shrinks as the list grows, e.g. 10 items wait 0.0001 s, so items appear
            // roughly one per frame.
            yield return new WaitForSeconds(0.01f / (itemsArray.Count * 10f));
        }
    }

    IEnumerator LoadEntitiesCoroutine(IList<EntityData> entitiesArray) {
        // Duplicates are dropped by Contains before slots are counted, so one entity listed twice
        // takes one slot.
        List<EntityData> lEntities = new List<EntityData>();
        foreach (var entity in entitiesArray) {
            if (!lEntities.Contains(entity))
                lEntities.Add(entity);
        }
        itemSlotOffset = lEntities.Count;
        // The list appends past its end, so the entity slots are made now, before items follow them.
        for (int i = 0; i < lEntities.Count; ++i)
            items.getElement(i, false);

        for (int i = 0; i < lEntities.Count; ++i) {
            EntityData lEntity = lEntities[i];
            var item = items.getElement(i, true) as StorageItem;
            item.Init(lEntity);
            yield return null;
        }
    }

    /// <summary>
    /// The storage is looked up by the entity's name, and the result reports whether the window
    /// ended up open.
    /// </summary>
    public override bool Open(EntityBase _entity) {
        return Show( _entity.Player.Items.GetStorage(_entity.name) ).IsOpened;
    }
    
    public static UINewStorage Show (Storage _storage) {
        // A null storage falls back to the player's first storage.
        TargetStorage = _storage ?? Player.Current.Items.Storages[0];
        UINewStorage storage = GUIManager.Instance.OpenWindow<UINewStorage>();
        storage.Mode = StorageMode.Browsing;
        return storage;
    }
    
    /// <summary>
    /// Opens the window in selection mode on the storage for the item's id and hands all callbacks
    /// to loadGoodsWindow.
    /// </summary>
    public static UINewStorage GetItem (Item _item, Action _onSelected, Action _onCanceled = null,
        Func<ItemData, int> _itemLimiter = null, Func<Item, Item> _priceCalculator = null,
        Func<ItemData, Item, int> _loadedCount = null) {
        TargetStorage = Player.Current.Items.GetStorage(_item.id);
        UINewStorage storage = GUIManager.Instance.OpenWindow<UINewStorage>();
        storage.Mode = StorageMode.Selecting;
        storage.loadGoodsWindow.Init(_item, _onSelected, _onCanceled, _itemLimiter, _priceCalculator, _loadedCount);
        return storage;
    }
    
    public override void OnOpen() {
        Debug.Log("UINewStorage OnOpen");
        
        storeIcon.sprite = TargetStorage.StorageIcon;
        storeName.text = TargetStorage.StorageName.Text;
        
        extendButton.gameObject.SetActive(true);

        // Same cache rule as SwitchStorage: the first visit starts from the current amount, so no
        // animation plays.
        int lastFillAmount;
        if ( !lastFill.TryGetValue(TargetStorage, out lastFillAmount) ) {
            lastFillAmount = TargetStorage.CurrentAmount;
            lastFill[TargetStorage] = lastFillAmount;
        }
        progressBar.SetWithoutAnimation(lastFillAmount, TargetStorage.Size);
        ShowFillAnimation(lastFillAmount, TargetStorage.CurrentAmount);

        ChangeCategory();
        
        // Arrow handlers are added on every open and removed in OnClose, so repeated opens do not
        // stack handlers. Each click looks up the current storage's index at click time.
        leftButton.onClick.AddListener(() => {
            SwitchStorage(Array.IndexOf(Player.Current.Items.Storages, TargetStorage) - 1);
        });
        rightButton.onClick.AddListener(() => {
            SwitchStorage(Array.IndexOf(Player.Current.Items.Storages, TargetStorage) + 1);
        });
        
        RefreshStorageSwitchButtons();
        
        storeIcon.transform.parent.localPosition = leftButton.gameObject.activeSelf ? new Vector3(140, 0) : new Vector3(-140, 0);
    }

    /// <summary>
    /// The left arrow shows only past the first storage, and the right one only before the last.
    /// </summary>
    void RefreshStorageSwitchButtons() {
        var index = Array.IndexOf(Player.Current.Items.Storages, TargetStorage);
        leftButton.gameObject.SetActive( index > 0 );
        rightButton.gameObject.SetActive( index + 1 < Player.Current.Items.Storages.Length );
    }

    public override void OnClose() {
        Debug.Log("UINewStorage OnClose");
        
        Mode = StorageMode.Browsing;
        items.Clear(0);

        if ( animRoutine != null ) {
            StopCoroutine(animRoutine);
            animRoutine = null;
        }

        // Saving the amount before clearing TargetStorage lets the next open animate from this
        // value.
        if ( TargetStorage != null ) {
            lastFill[TargetStorage] = TargetStorage.CurrentAmount;
            TargetStorage = null;
        }
        
        leftButton.onClick.RemoveAllListeners();
        rightButton.onClick.RemoveAllListeners();
    }
    
    /// <summary>
    /// Shared by both bar animations, and OnClose stops it.
    /// </summary>
    Coroutine animRoutine;
    
    public void ShowFillAnimation( int _from, int _to ) {
        if (_from == _to)
            return;
        // Duration is 0.2 s per unit of change, capped at 2 s, e.g. 5 units take 1 s and 20 units
        // take 2 s.
        this.StartCoroutine(FillAnimationRoutine(_from, _to, Mathf.Min(Mathf.Abs(_to - _from) * 0.2f, 2)), ref animRoutine);
    }

    private IEnumerator FillAnimationRoutine( int _from, int _to, float _length = 2f ) {
        float i = 0;
        // The maximum is read once, so a size change during the run is not reflected.
        int maxFill = TargetStorage.Size;
        
        while (i < _length) {
            progressBar.SetWithoutAnimation( Mathf.RoundToInt(Easing.easeInOutCirc(_from, _to, i / _length)), maxFill );

            i += Time.deltaTime;
            yield return null;
        }

        animRoutine = null;
    }
    
    public void ShowUpdateAnimation( int _from, int _to ) {
        this.StartCoroutine(UpdateAnimationRoutine(_from, _to), ref animRoutine);
    }

    /// <summary>
    /// Unlike the fill animation, this eases the bar's maximum from _from to _to while the current
    /// amount stays fixed at its value when the routine starts.
    /// </summary>
    private IEnumerator UpdateAnimationRoutine( int _from, int _to, float _length = 3f ) {
        float i = 0;
        int f = TargetStorage.CurrentAmount;

        while ( i < _length ) {
            progressBar.SetWithoutAnimation( f, Mathf.RoundToInt(Easing.easeInOutCirc(_from, _to, i / _length)) );
            
            i += Time.deltaTime;
            yield return null;
        }
        
        animRoutine = null;
    }

    [SerializeField] private UILoadGoods loadGoodsWindow;

    /// <summary>
    /// The handler is tied to enable and disable so an inactive window does not react to tab
    /// clicks.
    /// </summary>
    void OnEnable() {
        TabItem.onClick += OnTabClick;
    }
    
    void OnDisable() {
        TabItem.onClick -= OnTabClick;
    }
}
