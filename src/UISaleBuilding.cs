/*
 * A sell confirmation built on the storage window. Init works out a coin price at 75% of the
 * entity's sell price and adds a share for a house fence if one exists. It then shows the icons
 * and amount and hands over to the base Init for opening, question text and the OK binding. The
 * overridden OkButtonClick deletes a house's fence and sells the entity for the stored priceItem
 * instead of storing it.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Fences;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Road;
using UnityEngine;
using UnityEngine.UI;

public class UISaleBuilding : UIMoveBuildingsInStorage
{
    [SerializeField]
    protected Button closeButton;

    [SerializeField]
    protected Image priceIcon;

    [SerializeField]
    protected Text priceText;

    /// <summary>
    /// Set in Init and read in OkButtonClick, so the sale uses the price the window displayed.
    /// </summary>
    Item priceItem;

    [SerializeField]
    protected Image houseIcon;

    public static new void Show(EntityBase entity)
    {
        GUIManager.Instance.GetWindow<UISaleBuilding>().Init(entity);
    }

    public override void Init(EntityBase entity)
    {
        // isNotCastle is false for factories, farms and houses, and only in those cases does
        // Path.Instance.CancelChanges run.
        bool isNotCastle = entity.EntityData.Category != EntityCategory.Factory
            && entity.EntityData.Category != EntityCategory.Farm
            && entity.EntityData.Category != EntityCategory.House;
        if(!isNotCastle)
        {
            Path.Instance.CancelChanges();
        }
        Item pricefence = null;
        if (entity.EntityData.Category == EntityCategory.House)
        {
            // Only a house with an existing fence gets a fence price. ReBuild runs before
            // GetFencePrice.
            if (HouseFenceBuilder.Instance.FenceExists(entity.ID))
            {
                HouseFenceBuilder.Instance.ReBuild(entity.ID);
                pricefence =  HouseFenceBuilder.Instance.GetFencePrice(entity.ID);
            }
        }

        Item price = entity.EntityData.SellPrice();
        int iCoins = Player.Current.Items.Coins.id;
        // A coin price is scaled directly, and any other item is first turned into coins through
        // BasicPrice. Count is cut to int before scaling. Example: 10 coins give (int)7.5 = 7,
        // while 10 of an item with BasicPrice 5 give (int)(5 × 10 × 0.75) = 37.
        priceItem = price.id == iCoins
            ? new Item(iCoins, (int)((int)price.Count * 0.75f))
            : new Item(iCoins, (int)(price.Data.BasicPrice * (int)price.Count * 0.75f)); //converting price to coins and recalculate

        if (pricefence != null)
        {
            // The fence price goes through the same conversion and is added with Item's +
            // operator.
            priceItem += pricefence.id == iCoins
            ? new Item(iCoins, (int)((int)pricefence.Count * 0.75f))
            : new Item(iCoins, (int)(pricefence.Data.BasicPrice * (int)pricefence.Count * 0.75f)); //converting price to coins and recalculate
        }

        priceIcon.sprite = priceItem.Data.icon;
        priceText.text = priceItem.Count.ToString();
        houseIcon.sprite = entity.EntityData.icon;
        base.Init(entity);
    }

    public override void OkButtonClick(EntityBase entity)
    {
        Close();
        UIMainInterface.MainInterface.StartCoroutine(UIMainInterface.MainInterface.ResetObject(false));
        // The fence is deleted before the sale, and only for houses.
        if (entity.EntityData.Category == EntityCategory.House)
        {
            HouseFenceBuilder.Instance.DeleteFence(entity.ID);
        }
        Player.Current.Entities.SaleEntity(entity, priceItem);
    }

    public override void OnOpen()
    {
        // The close button acts like No, running ResetObject(true) and then Close. It is added
        // before base.OnOpen adds the No listener.
        closeButton.onClick.AddListener(() => {
            StartCoroutine(UIMainInterface.MainInterface.ResetObject(true));
            Close();
        });
        base.OnOpen();

    }

    public override void OnClose()
    {
        // Clears only its own button; base.OnClose clears OK and No.
        closeButton.onClick.RemoveAllListeners();
        base.OnClose();

    }

}
