/*
 * Trader window with two tabs, Buy and Sell. Buy lists the trader's goods and counts down to the
 * next restock hour, with a paid speedup. Sell lists any reward coins first, then slots filled
 * through AddItem, shows the estimated wait for those items and sells them via Trader.Sell. While
 * the trader is unavailable, it counts down until it becomes available again. Refresh rebuilds the
 * list and restarts the countdown coroutines; OnOpen and OnClose pair the item-update and
 * tab-click subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;
using Item = Mimenia.SDK.Items.Item;

public class UINewFestivalInterface : WindowBase
{
    [SerializeField]
    [Header("Locale")]
    private Text title;
    [SerializeField]
    private Text header;
    [SerializeField]
    private Text bottomMessage;
    [SerializeField]
    private Text bottomSubmessage;
    [SerializeField]
    [Header("Button")]
    private Button actionButton;
    [SerializeField]
    private Text buttonText;
    [SerializeField]
    private GameObject buttonItemPanel;
    [SerializeField]
    private Text buttonIconCount;
    [SerializeField]
    [Header("Lists")]
    private GUIList itemList;
    [SerializeField]
    private GroupLayoutPool tabs;
    /// <summary>
    /// Sized to the number of Mode values; Start picks one sprite per tab index.
    /// </summary>
    [SerializeField]
    private Sprite[] tabImages = new Sprite[Enum.GetNames(typeof (Mode)).Length];
    /// <summary>
    /// Sell slots, where slot i matches list position i. Empty slots are null. Refresh resizes the
    /// array to MaxSellItems, and a successful sale empties it.
    /// </summary>
    private Item[] exportItemArray = new Item[0];
    public static UINewFestivalInterface Instance;
    private Mode mode;
    [NonSerialized]
    public EntityTrader Trader;

    /// <summary>
    /// Built fresh on each access from the non-null slots in order, e.g. [A, null, B] gives [A, B].
    /// </summary>
    private List<Item> exportItemList
    {
        get
        {
            var result = new List<Item>();
            foreach (var element in exportItemArray)
                if (element != null)
                    result.Add(element);

            return result;
        }
    }
    
    /// <summary>
    /// A zero-count item clears the slot. The index must lie within the current array. Reopening
    /// with the current Trader triggers a Refresh.
    /// </summary>
    public void AddItem(Item item, int index)
    {
        if (item != null && item.Count==0)
            item = null;
        
        exportItemArray[index] = item;
        Open(Trader);
    }

    /// <summary>
    /// True only when exactly one slot holds this id; zero, two or more give false.
    /// </summary>
    public bool IsOneInList(Item pItem)
    {
        var count = 0;
        foreach (var element in exportItemArray)
            if (element != null && pItem.id == element.id)
                count++;

        return count == 1;
    }

    /// <summary>
    /// Adds up the counts of slots with this id, skipping the _expection object by reference. For
    /// example, slots of 3 and 2 with the 3 excluded give 2.
    /// </summary>
    public int ItemInListCount(ItemData pItem, Item _expection = null)
    {
        var count = 0;
        foreach (var element in exportItemArray)
            if (element != null && pItem.id == element.id && !ReferenceEquals(element, _expection))
                count += element.Count;

        return count;
    }

    /// <summary>
    /// Returns that slot's Count only if the index is in range and the slot holds the same id;
    /// otherwise returns 0.
    /// </summary>
    public int ItemInListCount(int _position, Item pItem, int _default = 0)
    {
        if (exportItemArray.IsInRange(_position) && exportItemArray[_position] != null && exportItemArray[_position].id == pItem.id)
            return exportItemArray[_position].Count;

        return 0;
    }

    /// <summary>
    /// Returns true only when the trader is available and the window opens or is already open.
    /// While the trader is unavailable, it shows a progress window instead; that window's callback
    /// speeds up selling and reopens this window.
    /// </summary>
    public override bool Open(Mimenia.SDK.Entities.EntityBase _entity)
    {
        Trader = _entity as EntityTrader;
        if (Trader == null)
            return false;

        if (Trader.IsAvailable)
        {
            if (Open() || IsOpened) 
            {
                Refresh();
                return true;
            }
        }
        else
            GUIElement<WindowBase>.GetElement<UIProgressInterface>().Open(
                Trader.NextAvailable.ToTime(),
                Trader.NextAvailableDuration, 
                Trader.EntityData.name.CapitalLocalize(), 
                () =>
                {
                    Trader.SellSpeedup();
                    Open(Trader);
                }, Trader.SellSpeedupPrice);

        return false;
    }

    /// <summary>
    /// Runs until StopAllCoroutines. The next restock is today if its hour is later than now,
    /// otherwise tomorrow: at 14:30, hour 18 gives 18:00 today and hour 9 gives 09:00 tomorrow.
    /// Once closestHour is reached it waits a second and refreshes, which replaces this coroutine.
    /// </summary>
    public IEnumerator RefreshImport(int closestHour)
    {
        var wait = new WaitForSeconds(1f);
        while (true)
        {
            int nextHour = Clocks.GetClosestHour(Trader.RestockHours);
            DateTime dateTime;
            if (nextHour > DateTime.Now.Hour)
                dateTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, nextHour, 0, 0);
            else
                dateTime = DateTime.Today.AddDays(1).AddHours(nextHour);
            bottomSubmessage.text = ((float) (dateTime - DateTime.Now).TotalSeconds).SecToTime();
            buttonIconCount.text = Trader.BuySpeedupPrice().ToString();
            if (Player.Current.IsTimeReachedNow(closestHour))
            {
                yield return wait;
                Refresh();
            }
            yield return wait;
        }
    }

    /// <summary>
    /// Ticks once a second until Clocks.time reaches the target, then waits one frame and
    /// refreshes.
    /// </summary>
    public IEnumerator RefreshExport(long _targetTime)
    {
        var wait = new WaitForSeconds(1f);
        while (Clocks.time < _targetTime)
        {
            bottomSubmessage.text = (_targetTime - Clocks.time).SecToTime();
            buttonIconCount.text = Trader.SellSpeedupPrice().ToString();
            yield return wait;
        }
        yield return null;
        Refresh();
    }

    public void Refresh()
    {
        // Stopping first keeps only one countdown running, since Refresh is also called from those
        // coroutines.
        StopAllCoroutines();
        itemList.Clear();
        switch (mode)
        {
            case Mode.Buy:
                // One box per trader item, followed by a box for buying a slot.
                foreach (var item in Trader.Items)
                    itemList.GetItem<FestivalBoxItem>().ShowBuy(item);

                itemList.GetItem<FestivalBoxItem>().ShowSlotBuy(false);

                actionButton.gameObject.SetActive(true);
                title.text = "traderBuyTitle".Localize();
                header.text = "traderBuyHeader".Localize();
                bottomMessage.text = "traderBuyBottom".Localize();
                buttonText.text = "traderBuySpeedup".Localize();
                buttonItemPanel.SetActive(true);
                StartCoroutine(RefreshImport(Clocks.GetClosestHour(Trader.RestockHours)));
                return;
            case Mode.Sell:
                if (Trader.IsAvailable)
                {
                    var amountOfRewards = 0;

                    // Rewards take the first list positions and sell slots start after them. With
                    // 2 rewards and MaxSellItems 5, slots 2 to 4 are shown. Resizing keeps the
                    // existing entries.
                    if (Trader.Reward != null && Trader.Reward.Count > 0)
                    {
                        foreach (var item in Trader.Reward)
                        {
                            amountOfRewards++;
                            var itemBox = (FestivalBoxItem) itemList.getElement(amountOfRewards - 1, true);
                            itemBox.ShowCoin(item);
                        }
                    }

                    Array.Resize(ref exportItemArray, Trader.MaxSellItems);
                    for (var i = amountOfRewards; i < exportItemArray.Length; i++)
                    {
                        // An empty slot looks up id -1. A slot is cleared when the player holds
                        // none of its item, and capped at the player's stock, e.g. 7 wanted with 5
                        // held gives 5.
                        var idn = exportItemArray[i] == null ? -1 : exportItemArray[i].id;
                        var count = Player.Current.Items.ItemCount(idn);
                        var itemBox = (FestivalBoxItem) itemList.getElement(i, true);
                        if (exportItemArray[i] == null || count <= 0)
                        {
                            itemBox.ShowEmpty();
                            exportItemArray[i] = null;
                        }
                        else
                        {
                            if (exportItemArray[i].Count > count)
                                exportItemArray[i].Count = count;
                            itemBox.ShowLoaded(exportItemArray[i]);
                        }
                    }

                    itemList.GetItem<FestivalBoxItem>().ShowSlotBuy(true);
                }

                title.text = "traderSellTitle".Localize();
                header.text = "traderSellHeader".Localize();
                // While unavailable, the button pays to end the wait and the text counts down.
                if (!Trader.IsAvailable)
                {
                    buttonText.text = "traderSellSpeedup".Localize();
                    bottomMessage.text = "traderSellBottom".Localize();
                    actionButton.gameObject.SetActive(true);
                    buttonItemPanel.SetActive(true);
                    StartCoroutine(RefreshExport(Trader.NextAvailable.ToTime()));
                    return;
                }

                buttonItemPanel.SetActive(false);
                // The sell button appears only when some slot holds items, and it shows how long
                // selling those items takes.
                if (exportItemList.Count > 0)
                {
                    actionButton.gameObject.SetActive(true);
                    buttonText.text = "traderDoSell".Localize();
                    bottomMessage.text = "traderSellTime".Localize();
                    bottomSubmessage.text = Trader.GetWaitTime(exportItemList).SecToTime();
                    return;
                }

                actionButton.gameObject.SetActive(false);
                bottomMessage.text = "traderSellEmpty".Localize();
                bottomSubmessage.text = string.Empty;
                return;
            default:
                return;
        }
    }

    /// <summary>
    /// Buy speeds up the restock. Sell, when available, sells the filled slots and clears them only
    /// on success; an empty list or a failed sale leaves the window open. While unavailable, it
    /// pays the speedup and closes.
    /// </summary>
    private void DoAction()
    {
        switch (mode)
        {
            case Mode.Buy:
                Trader.BuySpeedup();
                Refresh();
                return;
            case Mode.Sell:
                if (Trader.IsAvailable)
                {
                    var saleList = exportItemList;
                    if (saleList.Count <= 0 || !Trader.Sell(saleList))
                        return;
                    exportItemArray = new Item[0];
                    Close();
                    return;
                }

                Trader.SellSpeedup();
                Close();
                return;
            default:
                return;
        }
    }


    public override void OnOpen()
    {
        // TabItem.onClick is static, so this subscription must be undone in OnClose.
        Player.Current.Items.ItemsUpdatedEvent += ItemUpdate;        
        TabItem.onClick += OnTabClicked;
        RefreshTabs();
    }

    public override void OnClose()
    {
        StopAllCoroutines();
        Player.Current.Items.ItemsUpdatedEvent -= ItemUpdate;
        TabItem.onClick -= OnTabClicked;
    }


    /// <summary>
    /// Only negative removedCount values are handled, as an amount taken from matching slots in
    /// order. Example: -3 against a slot of 5 leaves a slot of 2; against a slot of 2, that slot is
    /// cleared and 1 carries on to the next match.
    /// </summary>
    private void ItemUpdate(int pId, int removedCount, StatisticTag pStatisticTag)
    {
        if (removedCount >= 0)
            return;
        
        var internalCount = -1 * removedCount;

        for (var i = 0; i < exportItemArray.Length; i++)
        {
            var item = exportItemArray[i];

            if ( item == null || item.id != pId || internalCount <= 0 )
                continue;
            
            if (item.Count > internalCount)
            {
                var left = item.Count - internalCount;
                var newItem = new Item(item.id, left);
                exportItemArray[i] = newItem;
                internalCount -= item.Count;
            }
            else
            {
                internalCount -= item.Count;
                exportItemArray[i] = null;
            }

        }
    }
    
    /// <summary>
    /// The tab index is cast to Mode: 0 is Buy and 1 is Sell. Clicking the current tab does
    /// nothing.
    /// </summary>
    private void OnTabClicked(int _i)
    {
        if (mode == (Mode) _i)
            return;
        mode = (Mode) _i;
        RefreshTabs();
        Refresh();
    }

    private void RefreshTabs()
    {
        var modeInt = (int) mode;
        // One tab per Mode; only the current mode's tab is marked selected.
        for (int i = 0; i < 2; i++)
        {
            var tab = tabs.getElement(i, false, true).GetComponent<TabItem>();
            tab.Reset(i == modeInt);
        }
    }

    protected override void Awake()
    {
        // Instance is set before base.Awake runs.
        Instance = this;
        base.Awake();
        actionButton.onClick.AddListener(DoAction);
    }

    void Start()
    {
        // Activates both tabs and gives each its sprite, the "tab" label, its selected flag and
        // its index, which is later passed back to OnTabClicked.
        for (int i = 0; i < 2; i++)
        {
            var component = tabs.getElement(i, true, false).GetComponent<TabItem>();
            component.gameObject.SetActive(true);
            component.Init(tabImages.Get(i), "tab", (int) mode == i, i);
        }
    }

    
    private enum Mode
    {
        Buy,
        Sell,
    }
}
