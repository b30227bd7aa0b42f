/*
 * Shows a job queue: the running job's icon, count and countdown, a slot per waiting job, empty
 * slots up to the queue size, and a buy-slot entry when the next slot has a price. Init rebuilds
 * everything and starts UpdateTimer, which calls SetTimer each second while a job runs. Open wires
 * the speed-up button and resets lastPrice, and Close removes the listener. Speed-up, slot
 * purchase and their ad variants all end in Refresh, which redraws from the stored queue data.
 */
using System.Collections;
using System.Collections.Generic;

using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using GarleTraSDK.Channel;

using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

public class TaskPanel : MonoBehaviour
{
	public Button SpeedUpButton;

	public Text titleText;

	public Image CurrentJobImage;

	public Text CurrentJobCountText;

	public Text TimerText;

	public Text EmptyText;

	public Text boostPrice;

	public GUIList SlotItemsList;

	public Image SpeedupPriceIcon;

	private ComponentJobQueueData _jobData;

	public TaskItem _taskItem;
	public Transform _Diamond;
	bool _isAds;
	public Transform SpeedUPAds;
	/// <summary>
	/// Open resets this to -1 so that the next SetTimer sees a change and writes the price text.
	/// </summary>
	private int lastPrice = -1;

	public void Refresh()
	{
		if (_jobData != null)
		{
			Init(_jobData);
		}
	}

	/// <summary>
	/// Redraws the whole panel. waitingSlots counts the queue slots other than the one held by the running
	/// job.
	/// </summary>
	public void Init(ComponentJobQueueData jobData)
	{
		SlotItemsList.Clear();
		_jobData = jobData;
		// For example, 3 queue slots give waitingSlots = 2.
		int waitingSlots = jobData.GetQueueSlots() - 1;
		EntityJob currentJob = jobData.GetCurrentJob();
		if (currentJob != null)
		{
			SpeedUpButton.gameObject.SetActive(value: true);
			CurrentJobImage.enabled = true;
			EmptyText.enabled = false;
			CurrentJobImage.sprite = ItemDatabase.instance[currentJob.ID].icon;
			int count = currentJob.Count;
			if (count > 1)
			{
				CurrentJobCountText.enabled = true;
				CurrentJobCountText.text = "x" + count;
			}
			else
			{
				CurrentJobCountText.enabled = false;
			}
			int slot = 0;
			// The copy is dequeued once to skip the first job, so only the jobs after it fill slot
			// items. The source list is left as it is.
			Queue<EntityJob> queue = new Queue<EntityJob>(jobData.GetJobs());
			queue.Dequeue();
			foreach (EntityJob item in queue)
			{
				((TaskItem)SlotItemsList.getElement(slot, true)).Init(item.AsItem.icon);
				slot++;
			}
			// Fills the remaining waiting slots with empty items; with 2 waiting slots and 1
			// queued job, slot 1 becomes empty.
			if (slot < waitingSlots)
			{
				while (slot < waitingSlots)
				{
					((TaskItem)SlotItemsList.getElement(slot, true)).Init(null);
					slot++;
				}
			}
			if (base.gameObject.activeInHierarchy && _jobData != null)
			{
				StartCoroutine(UpdateTimer());
			}
			else
			{
				StopCoroutine(UpdateTimer());
			}
		}
		else
		{
			SpeedUpButton.gameObject.SetActive(value: false);
			CurrentJobImage.enabled = false;
			EmptyText.enabled = true;
			CurrentJobCountText.enabled = false;
			TimerText.enabled = false;
			for (int i = 0; i < waitingSlots; i++)
			{
				((TaskItem)SlotItemsList.getElement(i, true)).Init(null);
			}
		}
		titleText.text = jobData.Entity.EntityData.name.Localize();
		// waitingSlots + 2 equals the queue slot count plus one, the same value InitSlotUp prices.
		// The buy entry therefore appears only when that next slot costs more than zero.
		if (_jobData.SlotPrice(waitingSlots + 2) > 0)
		{
			InitSlotUp();
		}
	}

    private void SpeedUp()
    {
        // Charges the gem speed-up price from GamePricing; the callback completes the current job
        // and redraws the panel.
        Payment.Pay(new Item(Player.Current.Items.Gems.id, GamePricing.SpeedUpPrice(_jobData)), StatisticTag.skipTaskByGem, delegate
        {
            _jobData.DoCurrentJob();
            Refresh();
        }, null, _jobData.Entity.ViewGameObject);
    }

    private void BuySlot()//队列扩展
	{
       
		// When _isAds is false, a rewarded video grants the slot on success. Otherwise
		// SlotPurchase is tried, and if it fails the gem bank opens.
		if (!_isAds)
        {
            IAPUnityWrapper.instance.ShowRewardVideoAd("4", new System.Action<bool>((_success) => {
                if (_success)
                {
                    _jobData.SlotPurchaseADS();
                    Refresh();
                }
            }));
        }
        else
        {
            // A Random.Range(0f, 1f) value below 0.3 gives roughly a 30 percent chance of an
            // interstitial before the purchase.
            if (UnityEngine.Random.Range(0f, 1f) < 0.3f)
            {
                IAPUnityWrapper.instance.ShowInterstitialAd("3");
            }
            if (_jobData.SlotPurchase())
            {
                Refresh();
            }
            else
            {
                UIBank.ShowGem(StatisticTag.SLOTBUY);
            }
        }
       
		
	}
    private void InitSlotUp()
	{
		int slots = _jobData.GetQueueSlots() + 1;
		int price = _jobData.SlotPrice(slots);
		// The buy entry sits at index queue slots plus one, past the waiting-slot items that Init
		// fills.
		_taskItem = (TaskItem)SlotItemsList.getElement(slots, true);
		_taskItem.Init(BuySlot, price);
		// GetComponentsInChildren includes the parent itself; the first transform named Diamond is
		// kept for RefreshTaskItem.
		Transform[] mm = _taskItem.priceText.transform.parent.GetComponentsInChildren<Transform>();
		for (int a = 0;a< mm.Length; a++)
        {
			if (mm[a].name== "Diamond")
            {
				_Diamond = mm[a].transform;
				break;
			}
        }
		Debug.Log("InitSlotUp::"+ slots);
		RefreshTaskItem(false);
	}

    private void SetTimer()
    {
        float timer = _jobData.GetCurrentJob().Timer;
        if (timer > 0f)
        {
            TimerText.text = Clocks.SecToTime(timer);
        }
        else
        {
            TimerText.enabled = false;
        }
        // The price text is rewritten only when the price changes. A price of zero hides the gem
        // icon and shows the localized free label.
        int price = GamePricing.SpeedUpPrice(_jobData);
        if (price != lastPrice)
        {
            if (price > 0)
            {
                SpeedupPriceIcon.gameObject.SetActive(true);
                boostPrice.text = price.ToString();
            }
            else
            {
                SpeedupPriceIcon.gameObject.SetActive(false);
                boostPrice.text = "free".Get();
            }
        }
        lastPrice = price;
    }

    private IEnumerator UpdateTimer()
    {
        SetTimer();
        TimerText.enabled = true;
        while (_jobData.GetCurrentJob() != null)
        {
            SetTimer();
            yield return new WaitForSeconds(1f);
        }
        TimerText.enabled = false;
    }

    private void OnEnable()
    {
        // Subscribed only while the panel is enabled, so pricing changes update the price text of
        // a visible panel; OnDisable removes the handler.
        GamePricing.PriceCalculationModified += RefreshTimer;
    }

    private void OnDisable()
    {
        GamePricing.PriceCalculationModified -= RefreshTimer;
    }

    private void RefreshTimer()
    {
        if (_jobData != null && _jobData.GotJob())
        {
            SetTimer();
        }
    }

    public void Open()
    {
        lastPrice = -1;
        SpeedUpButton.onClick.AddListener(SpeedUp);
        base.gameObject.SetActive(value: true);
    }

    public void Close()
    {
        SpeedUpButton.onClick.RemoveAllListeners();
        base.gameObject.SetActive(value: false);
    }
    public void RefreshTaskItem(bool _is)

    {
        // Recomputes the next slot price the same way InitSlotUp does. _isAds is false only for a
        // price of exactly 6, and this also decides which branch BuySlot takes.
        int slots = _jobData.GetQueueSlots() + 1;
        int price = _jobData.SlotPrice(slots);
        _isAds = price!=6;

     
        // Only when jinke is at least 100 does the diamond icon follow _isAds. In that case, when
        // _isAds is false, the price text is also replaced.
        if (IAPUnityWrapper.instance.jinke >= 100)
		{

         
             if (_Diamond != null)
            {
                _Diamond.GetComponentInChildren<Image>().enabled = _isAds;
            }

            if (_taskItem != null && !_isAds)
            {

                _taskItem.priceText.text = "广告";


            }
        }
		
    }

    void SpeedAds()
    {
       
        Debug.Log("执行到:TaskPanel SpeedAds");
        IAPUnityWrapper.instance.ShowRewardVideoAd("7", new System.Action<bool>((_success) => {

             Debug.Log("奖励:TaskPanel SpeedAds");
            _jobData.DoCurrentJob();
            Refresh();
        }));
    }

    public void CreateSpeedUPAdsButton()
    {
        Utils.Log("TaskPanel CreateSpeedUPAdsButton");
        // The copy is made only when speed-up costs something. It is placed 150 units right of the
        // original, at z 0, and rewired to SpeedAds.
        if (GamePricing.SpeedUpPrice(_jobData)>0 && SpeedUpButton != null)
        {
            Vector3 btnSUVt3 = SpeedUpButton.transform.position;
            SpeedUPAds = Instantiate(SpeedUpButton.transform, SpeedUpButton.transform.parent);
            SpeedUPAds.position = new Vector3(btnSUVt3.x+150f,btnSUVt3.y);

            SpeedUPAds.GetComponentInChildren<Button>().onClick.RemoveAllListeners();
            SpeedUPAds.GetComponentInChildren<Button>().onClick.AddListener(SpeedAds);

            Transform[] _list = SpeedUPAds.transform.GetComponentsInChildren<Transform>();
            for (int a = 0; a < _list.Length; a++)
            {
                if (_list[a].GetComponent<Text>()!=null)
                {
                    Utils.Log("CreateSpeedUPAdsButton组件:" + _list[a].name + "--内容:"+ _list[a].GetComponent<Text>().text);

                }
				else
				{
                    Utils.Log("CreateSpeedUPAdsButton组件:" + _list[a].name );
                }
            }
        }
    }
}
