/*
 * Shows a countdown window with a progress bar, the time left and a speed-up price, driven either
 * by an entity's job queue or by a plain finish time. Open(EntityBase) subscribes to the queue's
 * begin, update and finish events, which feed SetProgress and close the window when the job
 * finishes. The other Open runs the RTimer coroutine, which updates once a second until the finish
 * time. Both store onSpeedUp and speedUpPrice for the buttons and SetProgress, and OnClose clears
 * the callback, the pricing hook, the subscription and the coroutines.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GarleTraSDK.Channel;

public class UIProgressInterface : WindowBase, ITargetedWindow
{
    [SerializeField]
    private Button speedUpButton;
    [SerializeField]
    private Text titleText;
    [SerializeField]
    private Text timeText;
    [SerializeField]
    private GameObject priceIcon;
    [SerializeField]
    private Text priceText;
    [SerializeField]
    private MainSlider slider;
    private ComponentJobQueueData jobData;
    /// <summary>
    /// Full length in seconds used to scale the bar; it stays 60 until SetMax is called.
    /// </summary>
    private int max = 60;

    private Action onSpeedUp;
    private Func<int> speedUpPrice;

    /// <summary>
    /// Last price shown, so the price text is rewritten only when the price changes; starting at -1
    /// makes the first nonnegative price always write.
    /// </summary>
    private int lastPrice = -1;


    #region Ads
    public Transform SpeedUPAds;
    #endregion

    protected override void Awake()
    {
        base.Awake();
        speedUpButton.onClick.AddListener(() => {
            // The callback is copied before Close, because OnClose sets onSpeedUp to null.
            Action action = onSpeedUp;
            Close();
            action.Execute();
        });
    }

    public void SetMax(int _max)
    {
        max = _max;
    }

    public void SetProgress(int _seconds, bool _instant = true)
    {
        timeText.text = Clocks.SecToTime(_seconds);

        if (_instant)
        {
            // The fill is the elapsed share: max 60 with 15 seconds left gives (60 - 15) / 60 =
            // 0.75.
            slider.value = (max - _seconds) / (float)max;
        }
        else
        {
            // A non-instant update animates to the same value over 0.5 seconds with an elastic
            // ease.
            slider.SetAnimated((max - _seconds) / (float)max, 0.5f, Easing.easeOutElastic);
        }

        priceText.gameObject.SetActive(speedUpPrice != null);

        if (speedUpPrice != null)
        {
            int price = speedUpPrice();

            if (price != lastPrice)
            {
                // A price of zero or less hides the currency icon and shows the localized "free"
                // text.
                if (price > 0)
                {
                    priceIcon.SetActive(true);
                    priceText.text = price.ToString();
                }
                else
                {
                    priceIcon.SetActive(false);
                    priceText.text = Language.Get("free");
                }
            }

            lastPrice = price;
        }
    }

    public void Subscribe(ComponentJobQueueData _jobData)
    {
        // Drops any earlier job queue first, so handlers are never attached to two queues at once.
        Unsubscribe();

        jobData = _jobData;

        if (jobData == null)
        {
            // A null job queue closes the window.
            Debug.Log("Subscribe null jobData");
            Close();
            return;
        }

        jobData.OnProduceUpdate += JobUpdate;
        jobData.OnProduceBegin += JobBegin;
        jobData.OnProduceFinish += JobFinish;
    }

    public void Unsubscribe()
    {
        if (jobData == null)
        {
            return;
        }

        jobData.OnProduceUpdate -= JobUpdate;
        jobData.OnProduceBegin -= JobBegin;
        jobData.OnProduceFinish -= JobFinish;

        jobData = null;
    }

    private void JobFinish(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {
        // On finish the bar is filled, with 0 seconds left, and the window closes.
        SetProgress(0);
        Close();
    }

    private void JobBegin(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {
        // A begin event without a job leaves the display unchanged.
        if (_entityJob == null)
        {
            return;
        }

        SetMax(_entityJob.Length);
        SetProgress(_entityJob.Timer);
    }

    private void JobUpdate(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {
        SetProgress(_entityJob.Timer, false);
    }

    private static void SpeedUp(ComponentJobQueueData _job)
    {
        // When CanSpeedUp reports false, UIBank.ShowGem is called with the recipe speed-up tag.
        if (!CanSpeedUp(_job))
        {
            UIBank.ShowGem(StatisticTag.RECIPE_SPEEDUP);
        }
    }

    public static bool CanSpeedUp(ComponentJobQueueData _job)
    {
        // With no entity or no job there is nothing to speed up, and returning true keeps SpeedUp
        // from showing anything.
        if (_job == null || _job.Entity == null || !_job.GotJob())
        {
            return true;
        }

        EntityBase entity = _job.Entity;
        // The next entity is found before SpeedUp runs, using the current job's ID. After a
        // successful speed-up it is selected, unless this entity is a clicker.
        EntityBase target = entity.GetNextByCategory(true, _job.GetCurrentJob().ID);

        if (!_job.SpeedUp())
        {
            return false;
        }

        if (target != null && entity.EntityData.Category != EntityCategory.Clicker)
        {
            target.GetData<ComponentMapObjectData>().OnObjectSelect();
        }

        return true;
    }

    public override bool Open(EntityBase _entity)
    {
        if (_entity == null)
        {
            return false;
        }

        ComponentJobQueueData data = _entity.GetData<ComponentJobQueueData>();

        if (data == null)
        {
            Debug.Log("Trying to init UIProgressInterface with null data");
            return false;
        }

        // Clicker entities get the camera following them and the selection highlight hidden.
        if (_entity.EntityData.Category == EntityCategory.Clicker)
        {
            GameCamera.instance.Follow(_entity.ViewObjectTransform);
            SelectionHighlight.instance.Hide();
        }

        Subscribe(data);

        // Proceeds when Open succeeds or the window was already open; otherwise the subscription
        // is undone below.
        if (Open() || IsOpened)
        {
            onSpeedUp = () =>
            {
                SpeedUp(data);
            };
            
            titleText.enabled = true;

            // Farms are titled by the current job's item name, and other entities by their own
            // name.
            titleText.text = (_entity.EntityData.Category == EntityCategory.Farm ? data.GetCurrentJob().AsItem.name : _entity.EntityData.name).CapitalLocalize();

            speedUpPrice = () => GamePricing.SpeedUpPrice(data);

            speedUpButton.gameObject.SetActive(true);

            #region Ads
            if (SpeedUPAds != null)
            {
                SpeedUPAds.gameObject.SetActive(true);
            }
            #endregion

            // Sets the length and the time left right away from the current job instead of waiting
            // for the next event.
            JobBegin(jobData, jobData.GetCurrentJob());
            return true;
        }

        Unsubscribe();

        return false;
    }

    public bool Open(long _finishTime, int _length, string _name = null, Action _onSpeedUp = null, Func<int> _speedupPrice = null)
    {
        #region Ads
        // The ad button is created before the finish check, so it can exist even when this call
        // returns false.
        CreateSpeedUPAdsButton();
        #endregion

        // A finish time that has already passed opens nothing.
        if (Clocks.time > _finishTime)
        {
            return false;
        }

        if (!Open())
        {
            return false;
        }

        if (_name != null)
        {
            titleText.enabled = true;
            titleText.text = _name;
        }
        else
        {
            titleText.enabled = false;
        }

        speedUpButton.gameObject.SetActive(_onSpeedUp != null);

        #region Ads
        if (SpeedUPAds != null)
        {
            SpeedUPAds.gameObject.SetActive(_onSpeedUp != null);
        }
        #endregion

        onSpeedUp = _onSpeedUp;

        if (_speedupPrice != null)
        {
            speedUpPrice = _speedupPrice;
        }
        else
        {
            // Without a price function, the price is computed from the seconds left at each call.
            speedUpPrice = () => GamePricing.SpeedUpPrice(_finishTime - Clocks.time);
        }


        StartCoroutine(RTimer(_finishTime, _length));

        return true;
    }

    private IEnumerator RTimer(long _finishTime, int _length)
    {
        SetMax(_length);
        // The first call fills the bar at once; later calls animate it once a second until the
        // finish time, then the window closes. For example, length 120 with 30 seconds left starts
        // the bar at 0.75.
        SetProgress((int)(_finishTime - Clocks.time));
        yield return null;
        WaitForSeconds waiter = new WaitForSeconds(1f);

        while (_finishTime > Clocks.time)
        {
            SetProgress((int)(_finishTime - Clocks.time), false);
            yield return waiter;
        }

        Close();
    }

    public static void HideTitle()
    {
        // Deactivates the title's game object itself, which the titleText.enabled settings in the
        // Open methods do not undo.
        GUIElement<WindowBase>.GetElement<UIProgressInterface>().titleText.gameObject.SetActive(false);
    }

    public override void OnOpen()
    {
        // Price changes refresh the display while the window is open; OnClose removes this hook.
        GamePricing.PriceCalculationModified += RefreshTimer;
    }

    private void RefreshTimer()
    {
        // Only a subscribed job queue refreshes here; windows opened from a finish time ignore
        // price changes.
        EntityJob job = jobData == null ? null : jobData.GetCurrentJob();

        if (job != null)
        {
            SetProgress(job.Timer);
        }
    }

    public override void OnClose()
    {
        onSpeedUp = null;
        GamePricing.PriceCalculationModified -= RefreshTimer;
        Unsubscribe();
        StopAllCoroutines();
    }

    public EntityBase[] GetTargets()
    {
        // Returns null when no job queue is subscribed, and otherwise an array holding only the
        // queue's entity.
        return jobData == null ? null : new EntityBase[] { jobData.Entity };
    }



    #region Ads
    public void SpeedAds()
    {
        Utils.Log("UIProgressInterface SpeedAds");
        // The reward callback runs the speed-up whatever bool the ad reports, copying onSpeedUp
        // before Close clears it.
        IAPUnityWrapper.instance.ShowRewardVideoAd("7", (bool Advalue) =>
        {
            Utils.Log("给与奖励 SpeedAds");
            Action action = onSpeedUp;
            Close();
            action.Execute();
        });
    }

    public void CreateSpeedUPAdsButton()
    {
        Utils.Log("UIProgressInterface CreateSpeedUPAdsButton");
        // The ad button is built once, and only when IAPUnityWrapper.instance.jinke is at least
        // 100. It is cloned from the speed-up button 2.2 units to its right and rewired to
        // SpeedAds. Its price text is replaced and its diamond child hidden, and it stays inactive
        // until an Open method shows it.
        if (SpeedUPAds == null)
        {
            if (IAPUnityWrapper.instance.jinke >= 100)
            {
                var PriceDiamondPos = speedUpButton.transform.position;
                SpeedUPAds = Instantiate(speedUpButton.transform, speedUpButton.transform.parent);
                SpeedUPAds.position = new Vector3(PriceDiamondPos.x + 2.2f, PriceDiamondPos.y);

                SpeedUPAds.GetComponentInChildren<Button>(true).onClick.RemoveAllListeners();
                SpeedUPAds.GetComponentInChildren<Button>(true).onClick.AddListener(SpeedAds);
                Transform[] SB = SpeedUPAds.transform.GetComponentsInChildren<Transform>(true);
                for (int i = 0; i < SB.Length; i++)
                {
                    if (SB[i].name == "priceCount")
                    {
                        SB[i].GetComponent<Text>().text = "广告";
                    }
                    if (SB[i].name == "Diamond")
                    {
                        SB[i].gameObject.SetActive(false);
                    }
                }
                SpeedUPAds.gameObject.SetActive(false);
            }
            Utils.Log("创建UIProgressInterface CreateSpeedUPAdsButton");
        }
    }
    #endregion
}
