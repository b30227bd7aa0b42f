/*
 * Shows the shop as category tabs over a pooled, scrollable item list. Awake sets the singleton
 * and rebuilds each category's subcategory from the entity database. Show and Init open the
 * window, and ShopSettings clears the pools and recounts new items. The private changeCategory
 * then selects a category and runs LoadItems, which fills the tabs, sorts ids through FillItems,
 * fills the list and ends in LoadAllItems by raising the load and category events. Tab clicks
 * arrive through the static TabItem.onClick while the window is enabled, and the pool's show and
 * hide callbacks keep allItems in step with the visible items.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class ShopWindow : WindowBase
{
    public class ShopItemPath
    {
        public byte CategoryIndex;
        public ShopCategory Category;
        public byte SubcategoryIndex;
        public ShopSubCategory Subcategory;
        public EntityData Item;
    }

    [SerializeField] private Button closeButton;
    [SerializeField] private GroupLayoutPool tabs;
    public PooledScrollPanel items;
    [SerializeField] UnityEngine.Sprite[] priceImages;

    public static event Action OnCategoryChanged;
    public static event Action OnSubcategoryChanged;
    /// <summary>
    /// Raised from LoadAllItems once a category's items are in the list, before OnCategoryChanged.
    /// </summary>
    public static event Action OnAllItemsLoad;

    [SerializeField] private UnityEngine.UI.Text newInShopCountText;
    [SerializeField] private Text titleText;
    [SerializeField] private ScrollRect scroller;
    [SerializeField] private ShopCategory[] Categories;
    /// <summary>
    /// Picks an icon from the singleton's priceImages: Timer uses index 1, MaxPeople uses index 2
    /// and any other value uses index 0. The array needs at least three entries, and Awake must
    /// already have set instance.
    /// </summary>
    public static Sprite GetPriceSprite(SpritesEnum name)
    {
        switch (name)
        {
            case SpritesEnum.Timer:
                return instance.priceImages[1];
            case SpritesEnum.MaxPeople:
                return instance.priceImages[2];
            default:
                return instance.priceImages[0];
        }
    }

    private ShopCategory currentCat;
    private ShopSubCategory currentSubCat;
    private int currentCatNo;

    /// <summary>
    /// Entity the shop was asked to open on; it is cleared once the list has scrolled to it, or
    /// when the window closes.
    /// </summary>
    private EntityData currentEntityData = null;

    public static ShopWindow instance;

    /// <summary>
    /// Items the pooled panel currently shows, kept up to date by OnItemShow and OnItemHide;
    /// OnClose hides their hints.
    /// </summary>
    private List<ShopItem> allItems = new List<ShopItem>();

    /// <summary>
    /// Scans categories and subcategories from the last index down. If an id appears in several
    /// subcategories, the highest category index wins, then the highest subcategory index. Returns
    /// null when the id is in none. Indexes are stored as bytes, so they only fit up to 255.
    /// </summary>
    [CanBeNull]
    public ShopItemPath GetItemPath(EntityData _entity)
    {
        for (int i = Categories.Length - 1; i >= 0; i--)
        {
            var cat = Categories[i];
            for (int j = cat.SubCategories.Length - 1; j >= 0; j--)
            {
                var subcat = cat.SubCategories[j];
                for (int j2 = subcat.entetys.Length - 1; j2 >= 0; j2--)
                {
                    if (_entity.id != subcat.entetys[j2]) continue;
                    return new ShopItemPath()
                    {
                        Category = cat,
                        CategoryIndex = (byte) i,
                        Subcategory = subcat,
                        SubcategoryIndex = (byte) j,
                        Item = _entity
                    };
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Matches a subcategory only by the database category of its first entity id, scanning from
    /// the last index down; the returned path has no Item. Every subcategory must hold at least one
    /// id.
    /// </summary>
    public ShopItemPath GetItemPath(EntityCategory _entity)
    {

        for (int i = Categories.Length - 1; i >= 0; i--)
        {
            var cat = Categories[i];
            for (int j = cat.SubCategories.Length - 1; j >= 0; j--)
            {
                var subcat = cat.SubCategories[j];
                if (EntityDatabase.instance[subcat.entetys[0]].Category != _entity) continue;
                return new ShopItemPath()
                {
                    Category = cat,
                    CategoryIndex = (byte) i,
                    Subcategory = subcat,
                    SubcategoryIndex = (byte) j,
                };
            }
        }
        return null;
    }

    public bool IsCategorySelected([NotNull] ShopItemPath _path)
    {
        return currentCat == _path.Category;
    }
    public bool IsSubcatSelected([NotNull] ShopItemPath _path)
    {
        return _path.Subcategory == currentSubCat;
    }

    /// <summary>
    /// Takes the tab at the path's category index from the tab pool, and logs an error when the
    /// pool has no element there.
    /// </summary>
    [NotNull]
    public Button GetCategoryObject([NotNull] ShopItemPath _path)
    {
        LayoutElement baseButton = tabs.getElement(_path.CategoryIndex);
        if (baseButton == null)
        {
            Debug.LogError("GetCategoryObject returned null value!");
            return null;
        }
        return baseButton.GetComponent<Button>();
    }
    /// <summary>
    /// Returns null unless the path's category is shown and its subcategory is not. Otherwise it
    /// returns the Next button of the first ShopSubCategoryItem under this window.
    /// </summary>
    [CanBeNull]
    public Button GetSubcategoryObject([NotNull] ShopItemPath _path)
    {
        if (!IsCategorySelected(_path)) return null;
        if (IsSubcatSelected(_path)) return null;
        var btn = GetComponentInChildren<ShopSubCategoryItem>();
        return btn.Next;
    }

    /// <summary>
    /// Searches the list only when the path's subcategory is the one shown, comparing each entry's
    /// Data with the path's Item by reference.
    /// </summary>
    public GUIItem GetItemObject([NotNull] ShopItemPath _path)
    {
        if (!IsSubcatSelected(_path)) return null;
        var result = (GUIItem)items.Find(
                _o => _o != null && ((ShopItem.InfoBase)_o).Data == _path.Item
            , true
        );
        return result;
    }

    /// <summary>
    /// An entity found in no subcategory falls back to the first category and that category's first
    /// subcategory.
    /// </summary>
    public void changeCategory(EntityData _entity)
    {
        var path = GetItemPath(_entity);
        if (path == null)
        {
            changeCategory(null,null);
            return;
        }
        changeCategory(path.Category, path.Subcategory);
    }
    public void changeCategory(EntityCategory category)
    {
        var path = GetItemPath(category);
        if (path == null)
        {
            changeCategory(null,null);
            return;
        }
        changeCategory(path.Category, path.Subcategory);
    }

    /// <summary>
    /// Null arguments fall back to Categories[0] and its first subcategory, so neither array may be
    /// empty.
    /// </summary>
    private void changeCategory(ShopCategory cat = null, ShopSubCategory subCat = null)
    {

        isLoading = true;
        currentCat = cat ?? Categories[0];
        currentSubCat = subCat ?? currentCat.SubCategories[0];
        currentCatNo = Categories.IndexOf(currentCat);


        titleText.text = currentCat.name.Localize();

        // FillTabs adds every tab's new-item count onto countOfNew, so the count restarts from
        // zero on each change.
        countOfNew = 0;
        StopAllCoroutines();
        LoadItems();
    }

    /// <summary>
    /// FillItems returns the ids already sorted. The entry equal to currentEntityData is flagged in
    /// its Info and scrolled to, and currentEntityData is then cleared so later reloads leave the
    /// scroll alone. Example: with sorted ids [12, 7, 30] and pending entity 7, indexOf becomes 1
    /// and the list scrolls to the second entry.
    /// </summary>
    private void LoadItems()
    {
        FillTabs(currentCatNo);
        var fill = FillItems(currentSubCat.entetys);
        allItems.Clear();
        int indexOf = -1;
        ShopItem.Info[] items1 = new ShopItem.Info[fill.Count];
        for (var k = fill.Count - 1; k >= 0; k--)
        {
            var entity = EntityDatabase.instance[fill[k]];
            if (entity == currentEntityData)
                indexOf = k;

            items1[k] = new ShopItem.Info(entity, entity == currentEntityData);
        }
        this.items.Set(items1);
        if (indexOf >= 0)
        {
            items.ScrollTo(indexOf);
            currentEntityData = null;
        }

        LoadAllItems();
    }
    /// <summary>
    /// On the first call after ShopSettings, each tab is created with getElement(n, true) and Init,
    /// and allTabsLoad is set; later calls only Reset the existing tabs. The tab whose index equals
    /// pTabNo is active, and each tab's new-item count is added to countOfNew.
    /// </summary>
    private void FillTabs(int pTabNo =0)
    {
        int catCount = Categories.Length;
        int tabNumber = 0;
        if (allTabsLoad)
            foreach (var cat in Categories)
            {

                var nov = Mimenia.SDK.Player.Current.NewsInList(ItemsInShopCategoryList(cat));
                countOfNew += nov;
                TabItem tab = tabs.getElement(tabNumber).GetComponent<TabItem>();
                tab.Reset(tabNumber == pTabNo, nov);
                tabNumber++;
            }

        else
        {


            foreach (var cat in Categories)
            {
                TabItem tab = tabs.getElement(tabNumber, true).GetComponent<TabItem>();
                var nov = Mimenia.SDK.Player.Current.NewsInList(ItemsInShopCategoryList(cat));
                countOfNew += nov;
                tab.Init(cat.icon, nov, tabNumber == pTabNo, tabNumber);

                tabNumber++;
            }
            allTabsLoad = true;
        }
    }
    private bool allTabsLoad = false;
    /// <summary>
    /// Returns the ids of entities that have shop packs, ordered by ascending weight. The weight is
    /// the level of the entity's pack (or its first pack), plus 100 when Buyable is not Success,
    /// plus id/1000. Example: id 1500 at level 3 weighs 4.5 when buyable and 104.5 when not.
    /// Entities without packs are skipped.
    /// </summary>
    public static List<int> FillItems(int[] entities)
    {

        //For bonus items
        var addShopPacksEnts = new SortedList<float, int>();

        foreach (var id in entities)
        {
            var entity = EntityDatabase.instance[id];
            if (entity.shopPacks.Length == 0)
                continue;

            var first = entity.GetPack() ?? entity.shopPacks.First();
            var weight = (float)first.level;
            if (EntityHelper.Buyable(entity) != EntityData.CanBuyResult.Success)
                    weight += 100;
            weight += entity.id / 1000.0f;

            // SortedList rejects duplicate keys, so an id whose weight equals an earlier one is
            // dropped.
            if (!addShopPacksEnts.ContainsKey(weight))
                addShopPacksEnts.Add(weight, entity.id);

        }

        return new List<int>(addShopPacksEnts.Values);
    }




    private int countOfNew = 0;

    /// <summary>
    /// Shows the badge from the count FillTabs gathered and ends loading, then raises
    /// OnAllItemsLoad before OnCategoryChanged.
    /// </summary>
    private void LoadAllItems()
    {
        SetNewCountText();

        isLoading = false;

        OnAllItemsLoad.Execute();
        OnCategoryChanged.Execute();
    }


    /// <summary>
    /// Marks the items of the category being left as seen before switching; the new category opens
    /// on its first subcategory.
    /// </summary>
    private void OnTabClick(int pCatNo)
    {
        Mimenia.SDK.Player.Current.RemoveFromNews(ItemsInShopCategoryList(currentCat));
        changeCategory(Categories[pCatNo]); ;
    }

    private List<int> ItemsInShopCategoryList(ShopCategory shopCategory)
    {
        List<int> ret = new List<int>();
        foreach (var sSc in shopCategory.SubCategories)
            foreach (var number in sSc.entetys)
                ret.Add(number);
        return ret;
    }
    public int GetCountOfNew()
    {
        int ret = 0;
        foreach (var cat in Categories)
        {
            var nov = Mimenia.SDK.Player.Current.NewsInList(ItemsInShopCategoryList(cat));
            ret += nov;
        }
        return ret;
    }
    private void SetNewCountText()
    {
        newInShopCountText.transform.parent.gameObject.SetActive(countOfNew >0);
        if (countOfNew > 0)
        {

            newInShopCountText.text = countOfNew.ToString();
        }
    }

    public static void Show()
    {
        instance.Init();
    }
    public static void Show(EntityData entity)
    {
        instance.Init(entity);
    }
    /// <summary>
    /// Opens on the first database entry with a matching category; a null result opens the shop as
    /// Show() would.
    /// </summary>
    public static void Show(EntityCategory category)
    {
        var ent =
            (EntityData)EntityDatabase.instance.entries.Find(
                t => ((EntityData)t).Category == category);

        Show(ent);
    }


    /// <summary>
    /// The shared tab click is handled only while the shop is enabled.
    /// </summary>
    private void OnEnable()
    {
        TabItem.onClick += OnTabClick;
    }
    private void OnDisable()
    {
        TabItem.onClick -= OnTabClick;
    }

    /// <summary>
    /// Marks the open category's items as seen, drops the close listener added by ShopSettings,
    /// forgets the pending entity and hides item hints.
    /// </summary>
    public override void OnClose()
    {

        if(currentCat != null)
            Mimenia.SDK.Player.Current.RemoveFromNews(
                ItemsInShopCategoryList(currentCat));

        closeButton.onClick.RemoveAllListeners();
        currentEntityData = null;
        HideAllHint();
    }

    public override void OnOpen()
    {
        base.OnOpen();
        ShopItem.lastBought = null;
    }

    /// <summary>
    /// Clears the pools and allTabsLoad so FillTabs recreates the tabs, and recounts new items for
    /// the badge. It rebinds the close button, removing listeners first so Close is bound once. It
    /// then loads the requested entity's category, or the category shown last time; on the first
    /// open that category is null, so the first one is used.
    /// </summary>
    public void ShopSettings()
    {

        isLoading = false;
        allTabsLoad = false;
        allItems.Clear();
        items.Clear();
        tabs.Clear();



        countOfNew = GetCountOfNew();
        SetNewCountText();

        closeButton.gameObject.SetActive(true);
        closeButton.onClick.RemoveAllListeners();
        closeButton.onClick.AddListener(() => { Close(); });
        if (currentEntityData == null)
        {
            changeCategory(instance.currentCat, instance.currentSubCat);
            return;
        }
        changeCategory(currentEntityData);
    }

    private void Init(EntityData entity = null)
    {
        Open();
        currentEntityData = entity;
        ShopSettings();
    }

    /// <summary>
    /// Wires the singleton and pool callbacks. It then gives each category a single subcategory
    /// that lists, in database order, the entities of that category with shop packs, using the icon
    /// of the first one. A category with no such entities keeps its serialized subcategories.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        scroller.onValueChanged.AddListener(CheckShopItemsPos);
        instance = this;
        items.OnItemShow += OnItemShow;
        items.OnItemHide += OnItemHide;
        var db = EntityDatabase.instance;
        foreach (ShopCategory cat in Categories)
        {
            var groups = db.GetByCategory(cat.Category).FindAll(_e=>((EntityData)_e).shopPacks.Length>0);
            if(groups.Count == 0)
                continue;
            EntityData first = ((EntityData)groups[0]);

            // The name is set from the first element of cat.Category; changeCategory later
            // localizes it as the title.
            cat.name = cat.Category[0].ToString();

            cat.SubCategories = new[]
            {
                new ShopSubCategory
                {
                    icon = first.icon,
                    entetys = new int[groups.Count]
                }
            };
            for (var j = groups.Count - 1; j >= 0; j--)
            {
                cat.SubCategories[0].entetys[j] = groups[j].id;
            }
        }
    }

    private void OnItemHide(IPooledScrollPanelItem _pooledScrollPanelItem)
    {
        allItems.Remove((ShopItem)_pooledScrollPanelItem);
    }

    private void OnItemShow(IPooledScrollPanelItem _pooledScrollPanelItem)
    {
        allItems.Add((ShopItem)_pooledScrollPanelItem);
    }

    public void AnimationOpenFinish()
    {
    }

    /// <summary>
    /// Turns scroll inertia back on whenever the scroll position changes.
    /// </summary>
    public void CheckShopItemsPos(Vector2 v)
    {
        scroller.inertia = true;
    }

    public void HideAllHint()
    {

        foreach (ShopItem item in allItems)
        {
            item.HideHint();
        }
    }
    private void HideCloseShop()
    {
        closeButton.gameObject.SetActive(false);
    }
}
