/*
 * Dialog for choosing an item and an amount to load into a target Item. Init takes the target and
 * callbacks, plus optional delegates for the per-item limit, price and already-loaded count. When
 * these are left out, the defaults are a limit of 999, the basic price times count in basic
 * currency, and nothing loaded. SelectItem sets the maximum from the limit and the player's stock,
 * and the up and down buttons step the count between 0 and that maximum. SetProgress redraws the
 * bar, the "count/max" text and the price. Accepting writes the item and count into the target,
 * runs onSelected and closes. Closing the storage window clears all state and runs onCanceled.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;
using Player = Mimenia.SDK.Player;

public class UILoadGoods : MonoBehaviour
{
    [SerializeField]
    private Button sendOrder;
    [SerializeField]
    private Button closeButton;
    
    [SerializeField]
    private Image itemImage;
    [SerializeField]
    private Text itemLoadProgressText;
    [SerializeField]
    private Text itemNameText;
    [SerializeField]
    private Text priceText;
    
    [SerializeField]    
    private Button upButton;
    [SerializeField]
    private Button downButton;
    [SerializeField]
    private MainSlider progressBar;

    /// <summary>
    /// The Item given to Init; AcceptItem assigns its Data and Count.
    /// </summary>
    private Item itemTarget;
    private ItemData itemSelected;
    /// <summary>
    /// Up and Down keep currentCount between 0 and currentMax.
    /// </summary>
    int currentCount;
    int currentMax;

    private Action onSelected;
    private Action onCanceled;
    
    private Func<ItemData, int> itemLimiter;
    private Func<Item, Item> priceCalculator;
    private Func<ItemData, Item, int> loadedCount;
    public static UILoadGoods Instance;


    /// <summary>
    /// The count is clamped again in case it lies outside the range, e.g. 5 with a maximum of 3
    /// gives 3. The callbacks are cleared before Close, so a later OnStorageClosed has no
    /// onCanceled left to run for this selection.
    /// </summary>
    void AcceptItem()
    {
        itemTarget.Data = itemSelected;
        itemTarget.Count = Mathf.Clamp(currentCount, 0, currentMax);
        onSelected.Execute();
        onSelected = null;
        onCanceled = null;
        Close();
    }

    private void Up()
    {
        // Если стоит на максимуме то выходим
        
        if (currentCount >= currentMax)
            return;

        currentCount++;

        SetProgress();
    }

    private void Down()
    {
        if (currentCount <= 0)
            return;

        currentCount--;
        SetProgress();
    }

    private int DefaultItemLimiter(ItemData _item)
    {
        return 999;
    }
    /// <summary>
    /// Example: BasicPrice 4 and Count 3 gives 12 of the basic currency. A missing item or item
    /// data gives an Item with no data and count 0.
    /// </summary>
    private Item DefaultPriceCalculator( Item _item )
    {
        if (_item == null || _item.Data == null)
            return new Item(null, 0);
        return new Item(ItemDatabase.instance.basicCurrency, _item.Data.BasicPrice * _item.Count);
    }
    private int LoadedCountDefault(ItemData _item, Item _itemIgnored)
    {
        return 0;
    }

    /// <summary>
    /// itemTarget must be set before SelectItem, which does nothing while it is null. The target's
    /// current Count is carried in as the starting count.
    /// </summary>
    public void Init(
        Item _item, 
        Action _onSelected, 
        Action _onCanceled = null, 
        Func< ItemData, int > _itemLimiter = null, 
        Func< Item, Item > _priceCalculator = null, 
        Func< ItemData, Item, int > _loadedCount = null
    )
    {
        itemTarget = _item;

        onSelected = _onSelected;
        onCanceled = _onCanceled;
        
        itemLimiter = _itemLimiter ?? DefaultItemLimiter;
        priceCalculator = _priceCalculator ?? DefaultPriceCalculator;
        loadedCount = _loadedCount ?? LoadedCountDefault;

        currentCount = _item.Count;
        SelectItem(_item.Data);
    }

    void SetProgress()
    {

        if (itemSelected != null)
        {
            // The fraction is count over max, e.g. 3/6 gives 0.5; a max of 0 or less gives 0 and
            // avoids dividing by zero. A count of 0 shows price "0" without calling the
            // calculator.
            progressBar.SetAnimated(currentMax <= 0 ? 0 : (float) currentCount/currentMax, 1, Easing.easeOutBounce);
            itemLoadProgressText.text = currentCount + "/" + currentMax;
            priceText.text = currentCount <= 0 
                ? "0" 
                : priceCalculator(new Item(itemSelected, currentCount)).Count.ToString();
        }
        else
        {
            progressBar.value = 0;
            itemLoadProgressText.text = "0/0";
            priceText.text = "0";
        }        
    }


    public void SelectItem(ItemData _item)
    {
        if ( itemTarget == null )
            return;

        

        // The count and name are reset only when a different item is chosen; choosing the same one
        // again keeps the count the player set.
        bool selectedItemChanged = (itemSelected != _item);
        itemSelected = _item;
        
        if (itemSelected == null)
        {
            itemImage.enabled = false;
            itemNameText.text = string.Empty;
            currentCount = 0;
            currentMax = 0;
            SetProgress();
            return;
        }

        int playerItems = Player.Current.Items.ItemCount(itemSelected.id);
        int currentStorageItemInFestival = loadedCount(itemSelected, itemTarget);
        
        // Example: limit 999, player holds 10, 4 already loaded elsewhere gives a max of 6. If
        // more is loaded than held, the max goes negative and Up does nothing.
        currentMax = Math.Min(itemLimiter(itemSelected), playerItems - currentStorageItemInFestival);
        if (selectedItemChanged)
        {
            itemNameText.text = itemSelected.name.CapitalLocalize();
            itemImage.enabled = true;
            itemImage.sprite = itemSelected.icon;
            
            // On a new item the count is clamped to 1..max, e.g. 0 becomes 1 and 8 with max 6
            // becomes 6; a max of 0 or less gives 0.
            currentCount = currentMax <= 0 ? 0 : Mathf.Clamp(currentCount, 1, currentMax);
        }
        SetProgress();


    }

    void Awake()
    {
        // The most recently awakened instance becomes the static Instance.
        Instance = this;
        sendOrder.onClick.AddListener(AcceptItem);
        upButton.onClick.AddListener(Up);
        downButton.onClick.AddListener(Down);
        // The storage window must already exist here; its close event drives the cancel path.
        var storageWindow = GUIManager.Instance.GetWindow<UINewStorage>();
        storageWindow.OnThisClosed += OnStorageClosed;
    }

    /// <summary>
    /// With itemTarget cleared, SelectItem does nothing until Init runs again.
    /// </summary>
    void OnStorageClosed()
    {
        itemSelected = null;
        itemTarget = null;
        onCanceled.Execute();
        onSelected = null;
        onCanceled = null;
        
        itemLimiter = null;
        priceCalculator = null;
        loadedCount = null;
    }

    void Close()
    {
        // Closes by invoking the close button's click, so all listeners on that button run.
        closeButton.onClick.Invoke();
    }

}
