/*
 * Window that lists the tasks of an EntityBoard and shows either a detail panel or a timer panel
 * for the selected task. Open(entity) stores the board in the static questManager and, only when
 * the base Open succeeds, subscribes to the board's task-generation and quest-completion events,
 * which OnClose removes again. OnOpen starts the Load coroutine, which fills one list row per
 * task, raises OnAllItemsLoad and then selects an order. Depending on the handler signature, a
 * board event either closes the window or reloads the list and reselects the task that was at the
 * previous selected index.
 */
using System;
using System.Collections;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Универсальный интерфейс управления заказами с любых построек
/// </summary>
public class UIOrdersInterface : WindowBase
{

    public static EntityBoard questManager { get; private set; }

    /// <summary>
    /// Read through questManager on every access, so the list always reflects the board most
    /// recently passed to Open.
    /// </summary>
    private static QuestInfo[] questList => questManager.Tasks;

    public static event Action OnAllItemsLoad;

    [SerializeField]
    private Button closeButton;

    [SerializeField]
    private GUIList orderList;

    [SerializeField]
    private UIQuestProgressBar timerPanel;

    public UIOrderDetailPanel detailPanel;

    /// <summary>
    /// Set in Awake, so it points at the last awakened instance.
    /// </summary>
    public static UIOrdersInterface Instance;

    protected override void Awake()
    {
        Instance = this;
        base.Awake();
        closeButton.onClick.AddListener(Close);
    }

    /// <summary>
    /// Refuses to open when the player's level is below the station's unlock level, which is 0 when
    /// the board has no station, and shows the required level as floating text; otherwise the
    /// window opens only when TakeRewards returns false.
    /// </summary>
    protected override bool TryOpen()
    {
        var levelRequirement = questManager.Station != null ?
            questManager.Station.GetUnlockLevel() : 0;

        if (Mimenia.SDK.Player.Current.level < levelRequirement)
        {
            SoaringText.instance.Init(levelRequirement, 1f);
            return false;
        }
        return !questManager.TakeRewards();
    }

    public override bool Open(Mimenia.SDK.Entities.EntityBase _entity)
    {
        // A non-board entity yields null here and the method returns false without opening.
        questManager = _entity as EntityBoard;
        if (questManager == null)
            return false;

        // Handlers are attached only after a successful open, so a refused open leaves no
        // subscriptions behind.
        if (Open())
        {
            questManager.OnGenerateTasks += Refresh;
            questManager.OnQuestComplete += Refresh;
            return true;
        }
        return false;
    }

    public override void OnOpen()
    {
        // -1 lets SelectOrder fall back to CurrentOrder once loading ends.
        StartCoroutine(Load(-1));
        base.OnOpen();
    }

    public override void OnClose()
    {
        if (questManager != null)
        {
            questManager.OnGenerateTasks -= Refresh;
            questManager.OnQuestComplete -= Refresh;
        }

        timerPanel.SetActive(false);
        detailPanel.SetActive(false);
        orderList.Clear();
        base.OnClose();
    }

    private void Refresh(EntityBoard _entityBoard, QuestInfo _questInfo)
    {
        Close();
    }

    private void Refresh(EntityBoard _entityBoard)
    {
        // The task is looked up with the current selected value before Refresh(QuestInfo) resets
        // it to -1, so this order matters; if the lookup gives null, IndexOf returns -1 unless the
        // array holds a null, and CurrentOrder picks the task.
        Refresh(questList.Get(selected, null));
    }

    public void Refresh(QuestInfo questInfo)
    {
        selected = -1;
        var index = Array.IndexOf(questList, questInfo);
        StartCoroutine(Load(index));
    }

    private void LoadAll()
    {
        isLoading = false;
        OnAllItemsLoad.Execute();
    }

    private IEnumerator Load(int currentIndex)
    {
        isLoading = true;
        orderList.Clear();

        for (int i = 0; i < questList.Length; i++)
        {
            var element = (UIOrderItem)orderList.getElement(i);
            element.Set(questList.Get(i, null));
            element.index = i;
            // The whole pass spreads about 0.01 s over all rows, for example 0.002 s per row for 5
            // tasks, so in practice each row takes about one frame.
            yield return new WaitForSeconds(0.01f / questList.Length);
        }
        // Selection runs after every row exists, because SetAnimation and RefreshBg walk the rows.
        LoadAll();
        SelectOrder(currentIndex);
    }

    /// <summary>
    /// Prefers the first task with time 0 or less that is ready, otherwise the first with time 0 or
    /// less, otherwise 0. Example: times [30, 0, 0] with the last ready gives 2; with none ready it
    /// gives 1.
    /// </summary>
    private int CurrentOrder()
    {
        var emptyIndex = -1;
        for (int i = 0; i < questList.Length; i++)
        {
            var quest = questList[i];
            if (quest.time > 0)
                continue;
            if (emptyIndex == -1) emptyIndex = i;
            if (quest.ready)
                return i;
        }

        return emptyIndex < 0 ? 0 : emptyIndex;
    }

    private void SetAnimation(int index)
    {
        for (int i = 0; i < orderList.count; i++)
            ((UIOrderItem)orderList[i]).SetAnimation(i == index);
    }

    private void RefreshBg(int index)
    {
        for (int i = 0; i < orderList.count; i++)
            ((UIOrderItem)orderList[i]).RefrshBg(i == index);
    }

    public void SelectOrder(QuestInfo _quest)
    {
        SelectOrder(Array.IndexOf(questList, _quest));
    }

    private int selected = -1;
    public void SelectOrder(int index)
    {
        if (index < 0)
            index = CurrentOrder();

        // Only a repeated, out-of-range index stops here; reselecting an in-range index refreshes
        // the panels again.
        if (index == selected && !questList.IsInRange(index))
            return;

        var currentQuest = questList.Get(index, null);
        if (currentQuest == null)
            return;

        selected = index;

        // A task whose time has run out shows its details; one still counting down shows the timer
        // panel.
        var isReady = currentQuest.time <= 0;
        if (isReady)
            ShowDetail(currentQuest);
        else
            ShowTimer(currentQuest, index);
        // Row i matches task i because Load assigns them in the same order, so the highlight lands
        // on the selected task.
        SetAnimation(index);
        RefreshBg(index);
    }

    private void ShowDetail(QuestInfo currentQuest)
    {
        timerPanel.SetActive(false);
        detailPanel.SetActive(true);
        detailPanel.Init(currentQuest);
    }

    private void ShowTimer(QuestInfo currentQuest, int index)
    {
        timerPanel.SetActive(true);
        detailPanel.SetActive(false);
        timerPanel.Init(currentQuest, index);
    }
}
