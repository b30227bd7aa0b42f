/*
 * One slot of the festival trading board. It switches among empty, selected, buy, sold and
 * slot-purchase modes through modeSwitcher. OnTap decides what a tap does in each mode. A filled
 * slot or an empty one opens the storage picker and reports the chosen item back to Owner at this
 * slot's index. A buy slot buys through Owner.Trader. A slot-purchase tile buys a new stock or
 * sell slot. Sold mode ignores taps.
 */
using Mimenia.SDK;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FestivalBoxItem : GUIItem, IPointerClickHandler
{
    /// <summary>
    /// The order matters, because each member's integer value is passed to modeSwitcher: Empty is 0
    /// and Slot is 4.
    /// </summary>
    enum Mode { Empty, Selected, Buy, Sold, Slot }

    [SerializeField]
    Text priceText;
    [SerializeField]
    Text countText;
    [SerializeField]
    Image itemIcon;
    [SerializeField]
    Button unloadButton;
    [SerializeField]
    EntityModeSwitcher modeSwitcher;
    [SerializeField]
    Text slotBuyPrice;
    Mode _currentMode;
    Mimenia.SDK.Items.Item _myItem;
    public UINewFestivalInterface Owner;

    Mode currentMode
    {
        get
        {
            return _currentMode;
        }
        set
        {
            _currentMode = value;
            modeSwitcher.Mode = (int)value;
        }
    }

    void Awake()
    {
        unloadButton.onClick.AddListener(DoUnload);
    }

    void DoUnload()
    {
        ShowEmpty();
        // Passing null tells the owner this slot no longer holds an item.
        Owner.AddItem(null, index);
    }

    public void ShowEmpty()
    {
        _myItem = null;
        currentMode = Mode.Empty;
        priceText.text = "???";
    }

    public void ShowLoaded(Mimenia.SDK.Items.Item _item)
    {
        currentMode = Mode.Selected;
        unloadButton.gameObject.SetActive(true);
        _myItem = _item;
        itemIcon.sprite = _item.Data.icon;
        // The sell price the trader offers for the loaded stack.
        priceText.text = Owner.Trader.GetSellPrice(_item).Count.ToString();
        countText.text = _item.Count.ToString();
    }

    public void ShowBuy(EntityTrader.ItemFlagged _item)
    {
        _myItem = _item;
        // An item already bought shows as Sold, which makes later taps do nothing.
        currentMode = _item.IsBought ? Mode.Sold : Mode.Buy;
        itemIcon.sprite = _item.Data.icon;
        countText.text = _item.Count.ToString();
        priceText.text = Owner.Trader.GetBuyPrice(_item).Count.ToString();
    }
    
    public void ShowSlotBuy(bool _isSellSlot)
    {
        currentMode = Mode.Slot;
        // The type of the placeholder records which kind of slot this tile buys; OnTap checks it
        // in Slot mode.
        _myItem = _isSellSlot ? new Mimenia.SDK.Items.Item() : new EntityTrader.ItemFlagged(0);
        slotBuyPrice.text = (_isSellSlot ? Owner.Trader.GetSellSlotPrice() : Owner.Trader.GetBuySlotPrice()).Count.ToString();
    }

    public void ShowCoin(Mimenia.SDK.Items.Item _item)
    {
        ShowLoaded(_item);
        unloadButton.gameObject.SetActive(false);
    }
    
    public void OnPointerClick(PointerEventData eventData)
    {
        OnTap();
    }

    public void OnTap()
    {
        switch (currentMode)
        {
            case Mode.Selected:
            {
                // A loaded coin stack is collected through the trader and the slot empties instead
                // of opening the picker.
                if (_myItem.id == Player.Current.Items.Coins.id)
                {
                    Owner.Trader.GetReward(_myItem);
                    ShowEmpty();
                    break;
                }
                
                UINewStorage.GetItem(_myItem, AcceptItem, null, ItemLimiter, GetPrice, LoadedCount);
                break;
            }
            case Mode.Empty:
            {
                // A blank placeholder that the picker fills in; AcceptItem then hands it to the
                // owner.
                _myItem = new Mimenia.SDK.Items.Item(null, 0);
                UINewStorage.GetItem(_myItem, AcceptItem, null, ItemLimiter, GetPrice, LoadedCount);    
                break;
            }
            case Mode.Buy:
            {
                var _itemFlagged = (EntityTrader.ItemFlagged) _myItem;
                // The view is redrawn only when the purchase succeeds; it then shows Sold.
                if (Owner.Trader.Buy(_itemFlagged))
                {
                    ShowBuy(_itemFlagged);
                }

                break;
            }
            case Mode.Slot:
                if (_myItem is EntityTrader.ItemFlagged)
                {
                    Owner.Trader.BuyStockSlot();
                }else
                {
                    Owner.Trader.BuySellSlot();
                }
                // Refreshes the whole board so the new slot appears.
                Owner.Refresh();
                break;
        }
        
    }

    int LoadedCount(ItemData _itemData, Mimenia.SDK.Items.Item _expeption)
    {
        // How many of this item other slots already hold, with the given item left out of the
        // count.
        return Owner.ItemInListCount(_itemData, _expeption);
    }

    Mimenia.SDK.Items.Item GetPrice(Mimenia.SDK.Items.Item _item)
    {
        return Owner.Trader.GetSellPrice(_item);
    }

    int ItemLimiter(ItemData _itemData)
    {
        return Owner.Trader.GetMaxBuyCount(_itemData);
    }

    void AcceptItem()
    {
        Owner.AddItem(_myItem, index);
    }
}
