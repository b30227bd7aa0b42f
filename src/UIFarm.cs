/*
 * Lays out the target's recipes as ReceipeItem elements. InitReciept first cuts the list after the
 * first recipe the player's level can't make. Lists of five or fewer are placed at once and raise
 * OnAllItemsLoad. Longer lists are split by SetList into pages, which get indicators, and a
 * coroutine fills the current page. The next-page button cycles through the pages and wraps back
 * to the first. The experience item is never shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;

public class UIFarm : UIProduceInterface
{
    [SerializeField]
    private Button nextPageButton;
    [SerializeField]
    private Transform nextArrowImage; 
    [SerializeField]
    private GroupLayoutPool pagesIndicators;
    
    private int currentPageNumber;
    
    /// <summary>
    /// Page size, also the largest list that InitReciept places without paging.
    /// </summary>
    private int itemOnPagesCount = 5;
    /// <summary>
    /// Holds the pages of recipes in order, rebuilt on each SetList.
    /// </summary>
    private List<List<ItemCraftData>> recieptList = new List<List<ItemCraftData>>();    
    
    public static event Action OnAllItemsLoad;

    /// <summary>
    /// Splits the list into pages of itemOnPagesCount. With 12 recipes, items 1 to 5 fill the first
    /// page, and the 6th flushes it and starts a new page with itemIndex set to 1. The 11th does
    /// the same, and the last two become a third page through the leftover check below.
    /// </summary>
    private void SetList(List<ItemCraftData> _reciept)
    {
        recieptList.Clear();
        currentPageNumber = 0;
        nextPageButton.transform.parent.gameObject.SetActive(true);
        int itemIndex = 0;
        List<ItemCraftData> tempList = new List<ItemCraftData>();
        foreach (ItemCraftData recieptItem in _reciept)
        {
            if (itemIndex < itemOnPagesCount)
            {
                itemIndex++;
                tempList.Add(recieptItem);
            }
            else
            {
                recieptList.Add(new List<ItemCraftData>(tempList));
                tempList.Clear();
                tempList.Add(recieptItem);
                itemIndex = 1;
            }
        }

        if (tempList.Count > 0)
        {
            recieptList.Add(new List<ItemCraftData>(tempList));
            tempList.Clear();
        }

        SetIndicatorsActive();
        ShowCurrentPageReciept();
    }

    


    private void SetIndicatorsActive()
    {
        pagesIndicators.Clear();
        // The arrow is mirrored on every page except the first.
        nextArrowImage.localScale = currentPageNumber == 0 ? Vector3.one : new Vector3(-1f, 1f, 1f);
        
        for (int i = 0; i < recieptList.Count; ++i)
        {
            var element = pagesIndicators.getElement(i).GetComponent<EntityModeSwitcher>();
            // Mode 1 marks the indicator of the page on screen, and 0 marks the others.
            element.Mode = i == currentPageNumber ? 1 : 0;
        }
    }
    

    private void ShowCurrentPageReciept()
    {
        getRecieptItems.Clear();
        SetAxis(recieptList[currentPageNumber].Count > 2);
        StopCoroutine("InitRecieptPage");
        StartCoroutine(InitRecieptPage(recieptList[currentPageNumber]));
    }
    
    /// <summary>
    /// Keeps recipes up to and including the first whose level is above the player's. With levels
    /// 1, 3, 7, 9 and player level 5, it returns 1, 3, 7.
    /// </summary>
    private List<ItemCraftData> CheckLevelReciept(List<ItemCraftData> _reciept)
    {
        List<ItemCraftData> allReciept = new List<ItemCraftData>(_reciept.Count);
        foreach (ItemCraftData recieptItem in _reciept)
        {
            allReciept.Add(recieptItem);
            if (recieptItem.Level > Player.Current.level)
            {
                return allReciept;
            }
        }

        return allReciept;
    }

    private void LoadAllItems()
    {
        OnAllItemsLoad.Execute();

		// The flag is cleared only after the event handlers have run.
		isLoading = false;
	}

    private void NextPage()
    {
        // Past the last page it wraps: with three pages, moving from page index 2 goes back to 0.
        currentPageNumber++;
        
        if (recieptList.Count > currentPageNumber)
        {
            ShowCurrentPageReciept();
        }
        else
        {
            currentPageNumber = 0;
            ShowCurrentPageReciept();
        }

        // Indicators and the arrow are updated after the page index changes.
        SetIndicatorsActive();
    }

    protected override void HidePanelAndItems()
    {
        nextPageButton.transform.parent.gameObject.SetActive(false);
        base.HidePanelAndItems();
    }

    private IEnumerator InitRecieptPage(IList<ItemCraftData> reciept)
	{
		foreach (var recieptItem in reciept)
		{
			if (recieptItem.Item.id == Player.Current.Items.Experience.id)
			{
				continue;
			}

			ReceipeItem item = getRecieptItems.getElement().GetComponent<ReceipeItem>();

			item.transform.localRotation = Quaternion.identity;

            bool haveLevel = recieptItem.Level <= Player.Current.level;
            // Unlocked items pass their item id and locked ones pass their required level; the
            // last argument tells whether the target is a producer.
            item.Init(recieptItem.Item.Data.icon, target, recieptItem, haveLevel, haveLevel ? recieptItem.Item.id : recieptItem.Level, target is EntityProducer);
        }
        
        // The button is shown only when there is more than one page.
        nextPageButton.transform.parent.gameObject.SetActive(recieptList.Count > 1);

        yield return null;
	}

	protected override void InitReciept(List<ItemCraftData> _reciept)
	{
        getRecieptItems.Clear();
        _reciept = CheckLevelReciept(_reciept);
        
        // Only this branch calls LoadAllItems; the paged path leaves OnAllItemsLoad unraised.
        if (_reciept.Count <= itemOnPagesCount)
        {
            SetAxis(_reciept.Count > 2);
            int index = 1;
            foreach (ItemCraftData recieptItem in _reciept)
            {
                if (recieptItem.Item.id == Player.Current.Items.Experience.id)
                {
                    continue;
                }
                
                var item = getRecieptItems.getElement(index).GetComponent<ReceipeItem>();
                item.transform.localRotation = Quaternion.identity;

                Sprite itemSprite = recieptItem.Item.Data.icon;
                bool haveLevel = recieptItem.Level <= Player.Current.level;
                
                item.Init(itemSprite, target, recieptItem, haveLevel, haveLevel ? recieptItem.Item.id : recieptItem.Level, target is EntityProducer);
                index++;
            }

            nextPageButton.transform.parent.gameObject.SetActive(false);
            LoadAllItems();
        }
        else
        {
            SetList(_reciept);
        }

        // A Factory target also raises OnProducerDragStart with itself.
        if (target.EntityData.Category == EntityCategory.Factory)
        {
            UIEventManager.OnProducerDragStart.Execute(target);
        }
    }
    

    public override void OnOpen()
    {
        // Added on each open and cleared in OnClose, so NextPage is not bound twice.
        nextPageButton.onClick.AddListener(NextPage);
	    base.OnOpen();
    }

    public override void OnClose()
    {
        nextPageButton.onClick.RemoveAllListeners();
        
		HidePanelAndItems();
		
        base.OnClose();
    }
}
