/*
 * Window that lists every achievement from AchievementManager in a pooled scroll panel and shows
 * the total of earned medal levels. TryOpen lets it open only when the player's achievements are
 * unlocked. OnOpen then runs ShowAll, whose coroutine builds and sorts one AchievementLine.Info
 * per achievement and hands the list to the pool. The pool's show and hide events keep
 * allAchievments equal to the rows currently shown, and GetLine searches that list. Each Info
 * carries ShowAll as its callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Quests;

public class UIAchievementInterface : WindowBase
{
    [SerializeField]
    Button closeButton;
    [SerializeField]
    Text doneCount;
    [SerializeField]
    public PooledScrollPanel achievementsPool;
    static UIAchievementInterface instance;

    /// <summary>
    /// The list is read from the manager on each access rather than cached.
    /// </summary>
    private List<Achievement> achievmentsList { get { return Mimenia.SDK.Quests.AchievementManager.Instance.Achivements; } }

    List<AchievementLine.Info> sortedList;

    private float currentX, newval;

    private List<AchievementLine> allAchievments = new List<AchievementLine>();

    /// <summary>
    /// Only rows the pool currently shows are searched, so without auto-scroll an off-screen
    /// achievement returns null. With auto-scroll, the pool scrolls to that achievement's Info and
    /// the search runs again; the line is found only if the pool has shown it by the time ScrollTo
    /// returns.
    /// </summary>
    public AchievementLine GetLine(Achievement _achievement, bool _autoScroll = false)
    {
        foreach (var line in allAchievments)
        {
            if (line.myAchieve == _achievement)
                return line;
        }

        if (!_autoScroll)
            return null;

        achievementsPool.ScrollTo(sortedList.Find(t => t.Achievement == _achievement));

        foreach (var line in allAchievments)
        {
            if (line.myAchieve == _achievement)
                return line;
        }
        return null;
    }

    void ShowAll()
    {
        // Clearing the row list and stopping any earlier load lets a reload start over, and the
        // pool refills the list through OnItemShow.
        isLoading = true;
        allAchievments.Clear();
        StopAllCoroutines();
        StartCoroutine(LoadItemCoroutine());
    }

    IEnumerator LoadItemCoroutine()
    {
        doneCount.text = string.Empty;
        int done = 0, max = 0;
        sortedList = new List<AchievementLine.Info>(achievmentsList.Count);
        foreach (var achieve in achievmentsList)
        {
            sortedList.Add(new AchievementLine.Info(achieve, ShowAll));
            // Earned medals for each achievement are all its levels once rewards are done, and its
            // current level otherwise. Two three-level achievements, one complete and one at level
            // 1, give "4/6".
            done += achieve.RewardDone ? achieve.levels.Count : achieve.level;
            max += achieve.levels.Count;
        }

        sortedList.Sort((_l, _r) => { return Achievement.compare(_l.Achievement, _r.Achievement); });

        achievementsPool.Set(sortedList, true);

        doneCount.text = done + "/" + max;

        // isLoading stays true until one frame after the pool receives the list.
        yield return null;

        StopAllCoroutines();
        LoadAll();

        yield break;
    }

    void OnItemHide(IPooledScrollPanelItem _pooledScrollPanelItem)
    {
        allAchievments.Remove((AchievementLine)_pooledScrollPanelItem);
    }

    void OnItemShow(IPooledScrollPanelItem _pooledScrollPanelItem)
    {
        allAchievments.Add((AchievementLine)_pooledScrollPanelItem);
    }

    void LoadAll()
    {
        isLoading = false;
    }

    List<int> FirstDone()
    {
        int done = 0;
        List<int> newList = new List<int>();
        for (int _i = 0; _i < achievmentsList.Count; _i++)
        {
            var achieve = achievmentsList[_i];
            done += achieve.level;
            if (achieve.done && !achieve.RewardDone && achieve.level < achieve.levels.Count)
                newList.Add(achievmentsList.IndexOf(achieve));
        }
        doneCount.text = done + "/" + achievmentsList.Count * 3;

        return newList;
    }
    
    IEnumerator UpdateScroll(RectTransform rect)
    {
        float _newCurrent = AnimationDurationByCount(Mathf.Abs(currentX - newval));
        Debug.Log(_newCurrent);
        while (currentX < newval)
        {
            currentX += _newCurrent;
            rect.localPosition = new Vector3(0, currentX, 0);
            if (currentX >= newval)
            {
                StopAllCoroutines();
            }
            yield return new WaitForSeconds(.05f);
        }
        yield break;
    }

    float AnimationDurationByCount(float countToUpdate)
    {
        if (countToUpdate < 200)
        {
            return 42f;
        }
        else if (countToUpdate < 800)
        {
            return 83f;
        }
        else return 124f;
    }

    void CloseWindow()
    {
        Close();
    }

    protected override void Awake()
    {
        instance = this;
        closeButton.onClick.AddListener(CloseWindow);
        achievementsPool.OnItemShow += OnItemShow;
        achievementsPool.OnItemHide += OnItemHide;
        base.Awake();
    }

    public override void OnOpen()
    {
        instance.gameObject.SetActive(true);
        instance.ShowAll();
    }

    public override void OnClose()
    {
        // Rows are dropped on close, and OnOpen rebuilds them through ShowAll.
        allAchievments.Clear(); 
    }

    protected override bool TryOpen()
    {
        // When achievements are locked, the unlock message is shown and the window stays closed.
        if (Player.Current.Achievements.IsUnlocked)
            return true;

        Player.Current.Achievements.ShowUnlockMessage();
        return false;
    }
}
