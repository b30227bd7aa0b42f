/*
 * Sell offer tile that shows an item the trader offers, with price and amount. A tap buys the item
 * through the owner's trader. An item already bought, or one just bought, is shown greyed with a
 * tick, and further taps are ignored.
 */
using Mimenia.SDK;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FestivalSellBoxItem : GUIItem, IPointerClickHandler 
{
    [SerializeField]
    Text priceText;
    [SerializeField]
    Text itemCountText;
    [SerializeField]
    Image itemIcon;
    [SerializeField]
    Image okIcon;
    EntityTrader.ItemFlagged _myItem;
    public UINewFestivalInterface Owner;

    public void ShowEmpty(Sprite itemSprite)
    {
        // Hides the whole price group, the parent of the price text, and not only the number.
        priceText.transform.parent.gameObject.SetActive(false);
        itemIcon.sprite = itemSprite;
        itemIcon.material = Materials.Get(MaterialType.Grayscale);
        okIcon.enabled = true;
        itemCountText.enabled = false;
        // Clearing the item is what makes later clicks return early.
        _myItem = null;
    }

    public void ShowItem(EntityTrader.ItemFlagged item)
    {
        // Items bought earlier go straight to the bought look, keeping their icon.
        if (item.IsBought)
        {
            ShowEmpty(item.Data.icon);
            return;
        }
        
        priceText.transform.parent.gameObject.SetActive(true);
        priceText.text = Owner.Trader.GetBuyPrice(item).Count.ToString();
        itemIcon.material = null;
        itemIcon.sprite = item.Data.icon;
        okIcon.enabled = false;
        _myItem = item;
        itemCountText.enabled = true;
        // E.g. a count of 3 shows "x3".
        itemCountText.text = "x" + item.Count;
    }
    
    public void OnPointerClick(PointerEventData eventData)
    {
        if (_myItem == null)
        {
            return;
        }
        
        // The tile switches to the bought look only when Buy succeeds.
        if (Owner.Trader.Buy(_myItem))
        {
            ShowEmpty(_myItem.Data.icon);
        }
    }
}
