/*
 * A pet-taming window built on the quest-item window. Init shows the pet's sprite and localized
 * name, replaces the OK and close listeners, copies the required items and draws them. OK closes
 * the window and passes the items to Payment.Pay under the pet-taming tag with the caller's
 * callbacks, while close calls the decline callback. Each row gets RefreshItems as its callback.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;

public class UITamePets : UINeedQuestItem
{
   

    [SerializeField]
    private Image petImage;

    [SerializeField]
    private Text petName;

    public void Init( Sprite _petAvatar,string _petName, List<Item> _items, Payment.EventHandler onPayAccepted, Payment.EventHandler onPayDeclined)
    {
        petImage.sprite = _petAvatar;
        petName.text = Language.Get(_petName);
        // Existing listeners are cleared first, so repeated Init calls do not stack payment or
        // decline handlers.
        this.okButton.onClick.RemoveAllListeners();
        this.okButton.onClick.AddListener(() =>
        {
            this.Close();
            Payment.Pay(items, StatisticTag.PetTaming, onPayAccepted, onPayDeclined, this.gameObject);
        });
        this.closeButton.onClick.RemoveAllListeners();
        this.closeButton.onClick.AddListener(() => { this.Close();
            if (onPayDeclined != null)
                onPayDeclined();
        });
        // A fresh list is used, so later changes to the caller's list itself do not affect it.
        items = new List<Item>();
        items.AddRange(_items);
        RefreshItems();
    }
	
	private void RefreshItems()
    {
        var itemsForEditing = items;
        int prefabIndex = 0;
        itemsList.Clear();
        var itemIndex = 0;
        // itemIndex walks the same list as the loop, so each row gets its matching item and can
        // trigger a full redraw.
        foreach (var elem in itemsForEditing)
            ((BuyItemPrefab)itemsList.getElement(prefabIndex++))
                .Init(itemsForEditing[itemIndex++], RefreshItems, this.myTag, this.myObj);
        CheckButtonActive(items);
    }

    public override void OkButtonClick()
    {
        Payment.Pay(items, StatisticTag.PetTaming, null, null, this.gameObject);
    }
}
