/*
 * Renders one achievement as a row in a pooled scroll list and lets the player claim the reward
 * for its current level. The pool hands the row an Info through Data and calls OnShow, which runs
 * Init to fill the title, description, reward icon, progress and medal sprites from the
 * Achievement. Init picks one of three states: all rewards taken (tick, "Max", no button),
 * progress reached (claim button, no bar), or still in progress (bar and count). Awake must run
 * before OnEnable, because OnEnable replays the tween that Awake creates and binds the claim
 * button to TakeRewards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Items;
using Mimenia.SDK.GUI;


public class AchievementLine : GUIItem, IPooledScrollPanelItem
{

    [SerializeField]
    Text achievementTitle;
    [SerializeField]
    Text achievementDescription;
    [SerializeField]
    public Button takeRewardButton;

    [SerializeField]
    MainSlider progressSlider;

    [SerializeField]
    GameObject progressPanel;

    [SerializeField]
    ItemPrefab rewardItem;

    [SerializeField]
    Text scoreCount;
    [SerializeField]
    Image tickDone;

    /// <summary>
    /// Index 3 of the sprite array is the sprite every medal slot gets before the earned slots are
    /// set in Init.
    /// </summary>
    [SerializeField] private Image[] medals = new Image[3]; 
    [SerializeField] private Sprite[] medalsSprite = new Sprite[4]; 

    [HideInInspector]
    public Vector3 myPos;
    [HideInInspector]
    public Achievement myAchieve;

    Action checkDone;

    TweenScaleMulti tweener;

    Info data;

    /// <summary>
    /// Payload the scroll pool stores for each row, pairing an achievement with the callback that
    /// Init receives.
    /// </summary>
    public class Info
    {
        public Achievement Achievement;
        public Action CheckDone;

        public Info() { }

        public Info(Achievement _achievement, Action _checkDone)
        {
            Achievement = _achievement;
            CheckDone = _checkDone;
        }
    }

    public void Init(Achievement achieve, Action checkDone)
    {
        myPos = transform.position;
        this.checkDone = checkDone;
        myAchieve = achieve;

        achievementTitle.text = achieve.name.Localize();
        // The localized description may hold a placeholder for the maximum progress; if formatting
        // throws, the raw localized text is shown instead.
        try
        {
            achievementDescription.text = string.Format(Language.Get(achieve.name + "_info"), achieve.maxProgress);
        }
        catch
        {
            achievementDescription.text = Language.Get(achieve.name + "_info");
        }
        var level = achieve.level;
        var progress = achieve.progress;
        var maxProg = achieve.maxProgress;
        if (achieve.RewardDone)
        {
            rewardItem.gameObject.SetActive(false);
            tickDone.enabled = true;
            progressPanel.SetActive(false);
            scoreCount.text = "Max";
            progressSlider.value = 1;

            takeRewardButton.gameObject.SetActive(false);
        }
        else
        {
            tickDone.enabled = false;
            var rewards = myAchieve.levels[achieve.level].reward;
            if (rewards != null && rewards[0] != null)
            {
                rewardItem.gameObject.SetActive(true);
                // A count of 1 or less shows no label, so a reward of 5 reads "+5" and a single
                // item shows only its icon.
                rewardItem.Init(rewards[0].id, rewards[0].Count <= 1 ? string.Empty : "+" + rewards[0].Count);
            }
            else
                rewardItem.gameObject.SetActive(false);
            if (progress >= maxProg)
            {
                progressPanel.SetActive(false);

                takeRewardButton.gameObject.SetActive(true);
            }
            else
            {
                progressPanel.SetActive(true);
                scoreCount.text = progress + "/" + maxProg;
		// Progress 3 of a maximum of 10 gives 0.3, and the clamp keeps the bar within 0 to 1.
		progressSlider.value = (float) Mathf.Clamp01((float)progress / (float)maxProg);

                takeRewardButton.gameObject.SetActive(false);
            }
        }
        
        // Every slot is first reset to sprite 3, and then the first N slots get the sprite at
        // their own index. N is all levels once rewards are done and the current level otherwise,
        // so at level 2, slots 0 and 1 show sprites 0 and 1 and slot 2 keeps sprite 3.
        foreach (var elm in medals) elm.sprite = this.medalsSprite[3];
        for (int i = 0; i < (achieve.RewardDone ? achieve.levels.Count : achieve.level); i++)
        {
            this.medals[i].sprite = this.medalsSprite[i];
        }
        
        
    }

    public void TakeRewards()
    {
        // GetReward runs between EffectDelayBegin and EffectDelayEnd, so the effects that End
        // returns can be retargeted to this row's reward icon as drops before EffectDelayExecute
        // plays them. The achievements window is closed afterwards.
        Player.Current.Items.EffectDelayBegin();
        myAchieve.GetReward();
        PlayerItems.EffectStack stack = Player.Current.Items.EffectDelayEnd();

        foreach (var item in stack.Stack)
        {
            item.Object = rewardItem.gameObject;
            item.Type = DisplayType.Drop;
        }

	    Player.Current.Items.EffectDelayExecute(stack);

	    GUIManager.Instance.GetWindow<UIAchievementInterface>().Close();
    }


    void Awake()
    {
        tweener = gameObject.AddComponent<TweenScaleMulti>();
        // Pop-in effect: the scale grows from 0.1 to 1.1, then settles at 1, over 0.2 seconds.
        tweener.Stages = new Vector3[] { Vector3.one * 0.1f, Vector3.one * 1.1f, Vector3.one };
        tweener.duration = 0.2f;
    }
    void OnEnable()
    {
        tweener.ResetToBeginning();
        tweener.PlayForward();


        takeRewardButton.onClick.AddListener(TakeRewards);
    }
    void OnDisable()
    {
        // Clearing the listeners here pairs with the AddListener in OnEnable, so a pooled row
        // enabled many times still calls TakeRewards once per click.
        takeRewardButton.onClick.RemoveAllListeners();
    }

    #region IPooledScrollPanelItem

    /// <summary>
    /// The setter casts, so only an Info or null may be assigned; anything else throws
    /// InvalidCastException.
    /// </summary>
    public object Data { get { return data; } set { data = (Info)value; } }
    public void OnShow()
    {
        // A row that has no data yet is left as it is.
        if (data == null)
            return;

        Init(data.Achievement, data.CheckDone);
    }
    public void OnHide()
    {

    }

    #endregion


    GameObject IPooledScrollPanelItem.gameObject { get { return gameObject; } }
    Transform IPooledScrollPanelItem.transform { get { return transform; } }
}
