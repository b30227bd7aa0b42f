/*
 * A feed panel for yards and animals. An animal resolves to its yard, and every unit in the yard
 * becomes a target. The basket shows when any unit has drops, and the food recipes show when any
 * unit is idle. Two job queues are tracked. jobData is the busy unit with the lowest timer and
 * drives the time text and slider. latestJob is the unit whose current job ends last and drives
 * the speed-up button and its price. Production start and end events rebuild the panel unless a
 * drag is in progress, and OnClose drops all subscriptions.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;

public class UIFeedAnimalInterface : SowOrHarwestInterface {
    #region SerializeFields

    [SerializeField]
    private MainSlider slider;
    [SerializeField]
    private UnityEngine.UI.Text timeText;
    public UnityEngine.UI.Button SpeedUpButton;
    public UnityEngine.UI.Text SpeedupPriceText;
    public UnityEngine.UI.Image SpeedupPriceIcon;
    [SerializeField]
    private UnityEngine.UI.Text name;

    #endregion

    #region Privates

    private EntityData unitType;

    private ComponentJobQueueData jobData;
    private ComponentJobQueueData latestJob;
    /// <summary>
    /// Written by SetDropAndReciept and read by InitReciept, InitBasket and UpdateUI. Both start as
    /// true.
    /// </summary>
    private bool basketActive = true, foodActive = true;
    /// <summary>
    /// The price last written to the label. Setting it to -1 makes the next SetSpeedupPrice redraw
    /// the label.
    /// </summary>
    int lastPrice = -1;
    #endregion
    #region Main

    /// <summary>
    /// An animal resolves to its yard, and any other entity becomes the only target. A missing yard
    /// or a yard with no units closes the panel; a yard with no units also opens the shop for its
    /// unit type.
    /// </summary>
    protected override void SetTargets(EntityBase _entity) {
        EntityYard yard = _entity as EntityYard;
        if (yard == null) {
            EntityAnimal animal = _entity as EntityAnimal;
            if (animal == null) {
                target = _entity;
                return;
            } else {
                yard = animal.Yard;
            }
        }

        if (yard == null || yard.Units.Count == 0) {
            Close();
            if (yard != null) {
                ShopWindow.Show(yard.UnitType);
            }
            return;
        }
        // Targets keep the same index order as yard.Units.
        targets = new EntityBase[yard.Units.Count];
        for (int i = yard.Units.Count - 1; i >= 0; i--) {
            targets[i] = yard.Units[i];
        }
    }

    protected override void InitReciept(List<ItemCraftData> _reciept) {
        if (foodActive == false) {
            return;
        }
        // The counter starts at 1 because InitBasket uses element 0. Every recipe item goes to the
        // first position of the two-item layout, and the basket goes to the second.
        int counter = 1;
        foreach (ItemCraftData _rec in _reciept) {
            SowItemPrefab it = getRecieptItems.getElement(counter, true, true).GetComponent<SowItemPrefab>();
            it.Init(_rec, target.EntityData.Category, foodActive);
            it.transform.localPosition = GetPosition(ItemCount.Two)[0];
            counter++;
        }
    }

    protected override void InitBasket(Sprite _spr) {
        if (basketActive == false) {
            return;
        }
        SowItemPrefab basket = getRecieptItems.getElement(0, true, true).GetComponent<SowItemPrefab>();
        EntityCategory category = target.EntityData.Category;
        basket.Init(_spr, category, basketActive);
        basket.transform.localPosition = GetPosition(ItemCount.Two)[1];
    }

    protected void SetDropAndReciept(ref FeedUIResult _info, bool gotFree, bool gotDrops) {
        basketActive = gotDrops;
        foodActive = gotFree;
        _info.HarvestSprite = targetJob.Settings.CollectorImage;
        _info.Receipes = targetJob.Settings.RecipeList;
    }

    protected override bool UseMultiraycast() {
        return true;
    }
    
    /// <summary>
    /// Unlike the base class, ending a drag here rebuilds the panel for the same target instead of
    /// raising OnDragEnd and closing.
    /// </summary>
    protected override void ReciepeDragEnd() {
        IsDragging = false;
        if (lastZoom >= 0) {
            GameCamera.instance.Zoom(lastZoom);
            lastZoom = -1;
        }
        Init(target);
    }
    protected override void OnProduceBegin(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob) {
        base.OnProduceBegin(_componentJobQueueData, _entityJob);
        if (IsDragging == false) {
            GetElement<UIProgressInterface>().Close();
            Init(target);
        }
    }
    protected override void OnProduceEnd(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob) {
        base.OnProduceEnd(_componentJobQueueData, _entityJob);
        if (IsDragging == false) {
            GetElement<UIProgressInterface>().Close();
            Init(target);
        }
    }

    /// <summary>
    /// Scans every unit. Any drop sets gotDrops, and any unit with no current job sets gotFree.
    /// Among busy units with no drops, the one with the smallest Timer is kept; for example, timers
    /// of 40 and 15 select the unit at 15. That unit's queue then feeds the timer through
    /// Subscribe.
    /// </summary>
    protected override void SetUIInfo(ref FeedUIResult _info) {
        bool gotFree = false;
        bool gotDrops = false;
        ComponentJobQueueData compFreeJoq = null;
        int timerOffest = Int32.MaxValue;
        name.text = target.name.Localize();
        // The speed-up block is hidden here and shown again only when a busy unit was found.
        SpeedUpButton.transform.parent.gameObject.SetActive(false);
        foreach (ComponentJobQueueData _jobq in targetJobs) {
            if (_jobq.GotDrop()) {
                gotDrops = true;
            }
            else {
                var j = _jobq.GetCurrentJob();
                if (j != null) {
                    if (j.Timer < timerOffest) {
                        compFreeJoq = _jobq;
                        timerOffest = j.Timer;
                    }
                }
                else {
                    gotFree = true;
                }
            }
        }
        SetDropAndReciept(ref _info, gotFree, gotDrops);
        if (compFreeJoq != null) {
            SpeedUpButton.transform.parent.gameObject.SetActive(true);
            Subscribe(compFreeJoq);
        }
        if (target is EntityYard) {
            unitType = (target as EntityYard).UnitType;
        }
        if (target is EntityAnimal) {
            unitType = (target as EntityAnimal).EntityData;
        }
    }

    /// <summary>
    /// The previous subscription is dropped first, so only one queue drives the timer. The current
    /// state is then drawn at once.
    /// </summary>
    public void Subscribe(ComponentJobQueueData _jobData) {
        Unsubscribe();
        this.jobData = _jobData;
        jobData.OnProduceUpdate += JobUpdate;
        jobData.OnProduceFinish += JobFinish;
        JobUpdate(jobData, jobData.GetCurrentJob());
    }

    public void Unsubscribe() {
        if (jobData == null) {
            return;
        }
        jobData.OnProduceUpdate -= JobUpdate;
        jobData.OnProduceFinish -= JobFinish;
        this.jobData = null;
    }

    private void JobFinish(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob) {
        SetProgress(0);
        Close();
    }

    private void JobUpdate(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob) {
        SetProgress(_entityJob.Timer);
    }

    public void SetProgress(int _seconds) {
        // Skips the update when no queue is subscribed or the queue has no job.
        if (jobData == null || jobData.GotJob() == false) {
            return;
        }
        timeText.text = Clocks.SecToTime(_seconds);
        // The fill is the elapsed share of the job. For example, a Length of 60 with 15 seconds
        // left gives (60-15)/60 = 0.75.
        slider.value = (float) (jobData.GetCurrentJob().Length - _seconds) / (float) jobData.GetCurrentJob().Length;
    }

    protected override void UpdateUI(bool _noclose = false) {
        // Whether anything can be shown is passed to the base as its no-close flag, and the same
        // check decides whether the panel is shown or hidden.
        base.UpdateUI(basketActive || foodActive);

        if (basketActive || foodActive) {
            ShowPanel();
        }
        else {
            HidePanel();
        }
        UpdateSpeedUpButton();
    }


    private void LatestJobUnsubscribe() {
        if (latestJob == null) {
            return;
        }
        latestJob.OnProduceFinish -= LatestJobOnProduceFinish;
        latestJob.OnProduceUpdate -= LatestJobOnProduceUpdate;
        latestJob = null;
    }

    /// <summary>
    /// Picks the queue whose current job has the largest endingTime. The scan runs from the last
    /// unit, and only a strictly larger value replaces the pick, so ties keep the higher index.
    /// With no busy unit, the timer subscription is dropped and the button is hidden.
    /// </summary>
    private void UpdateSpeedUpButton() {
        LatestJobUnsubscribe();
        latestJob = null;
        if (targetJobs != null) {
            var max = long.MinValue;
            for (int i = targetJobs.Length - 1; i >= 0; i--) {
                ComponentJobQueueData job = targetJobs[i];
				EntityJob current = job.GetCurrentJob();
				if (current == null) {
					continue;
				}
                if (current.endingTime > max) {
                    latestJob = job;
                    max = current.endingTime;
                }
            }
        }
        if (latestJob == null) {
            Unsubscribe();
            SpeedUpButton.gameObject.SetActive(false);
            return;
        }
        SpeedUpButton.gameObject.SetActive(true);
        latestJob.OnProduceFinish += LatestJobOnProduceFinish;
        latestJob.OnProduceUpdate += LatestJobOnProduceUpdate;
        // Passing null arguments works here because the handler only recomputes the price.
        LatestJobOnProduceUpdate(null, null);
    }

    private int SpeedUpPrice() {
        int price = 0;
        if (latestJob != null && latestJob.GetCurrentJob() != null) {
            // The price stays 0 when no job is running, and the label then shows the localized
            // free text.
            price = GamePricing.SpeedUpPrice(latestJob);
        }
        return price;
    }

    private void SetSpeedupPrice() {
        var price = SpeedUpPrice();
        // The label is redrawn only when the price differs from the last call.
        if (price != lastPrice) {
            if (price > 0) {
                SpeedupPriceIcon.gameObject.SetActive(true);
                SpeedupPriceText.text = (price).ToString();
            }
            else {
                SpeedupPriceIcon.gameObject.SetActive(false);
                SpeedupPriceText.text = Language.Get("free");
            }
        }
        lastPrice = price;
    }

    private void LatestJobOnProduceUpdate(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob) {
        SetSpeedupPrice();
    }

    private void LatestJobOnProduceFinish(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob) {
        UpdateSpeedUpButton();
    }

    /// <summary>
    /// Charges the price in bank currency. On success, DoSpeedUpAll completes latestJob's current
    /// job and picks the next job that ends last.
    /// </summary>
    private void SpeedUpAll() {
        Payment.Pay(new Item(ItemDatabase.instance.bankCurrency, SpeedUpPrice()), StatisticTag.SpeedUpJob, DoSpeedUpAll, null, target == null ? null : target.ViewGameObject);
    }


    private void DoSpeedUpAll() {
        latestJob.DoCurrentJob();
        UpdateSpeedUpButton();
    }
    
    public override void OnOpen() {
        lastPrice = -1;
        base.OnOpen();
        // Recomputes the price whenever the pricing rules change. This subscription is paired with
        // its removal in OnClose.
        GamePricing.PriceCalculationModified += RefreshTimer;
        SpeedUpButton.onClick.AddListener(SpeedUpAll);
        
    }


    protected override void OnDisable() {
        base.OnDisable();
        SpeedUpButton.gameObject.SetActive(false);
    }

    public override void OnClose() {
        GamePricing.PriceCalculationModified -= RefreshTimer;
        LatestJobUnsubscribe();
        Unsubscribe();
        // Removes every listener, including SpeedUpAll, which OnOpen added.
        SpeedUpButton.onClick.RemoveAllListeners();
        base.OnClose();
    }

    private void RefreshTimer() {
        if (latestJob != null && latestJob.GotJob()) {
            SetSpeedupPrice();
        }
    }
    #endregion
}
