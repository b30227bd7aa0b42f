/*
 * Keeps the on-screen list of active quest buttons in step with player loads, window changes and
 * quest events. Awake stores the instance and subscribes to static player, window and quest
 * events, and OnDestroy removes those subscriptions. Reset rebuilds the list from every current
 * order whose stage is visible and marks quests in _newtList as new, but does nothing while any
 * button is still animating. The list hides when a non-secondary window opens and shows again once
 * no window is open and the active player is the current one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIActiveQuest : MonoBehaviour
{
    [SerializeField] private GUIList questGuiList;
    /// <summary>
    /// Set in Awake; the static ResetList goes through it, so it needs an instance that has already
    /// woken.
    /// </summary>
    public static UIActiveQuest instance;
    /// <summary>
    /// Quests that began during play and are shown as new. The list is cleared on player loads and
    /// trimmed by RemoveFromNew.
    /// </summary>
    private List<QuestData> _newtList = new List<QuestData>();
    public GUIList QuestGuiList
    {
        get { return questGuiList; }
    }
    private void Awake()
    {
        instance = this;
        Mimenia.SDK.Player.OnBeforeLoad += PlayerOnOnBeforeLoad;
        Mimenia.SDK.Player.OnAfterLoaded += Player_OnAfterLoaded;
        Mimenia.SDK.Player.OnActiveChanged += PlayerOnOnAfterLoaded;
        Mimenia.SDK.GUI.GUIManager.OnWindowOpened += GUIManager_OnWindowOpened;
        Mimenia.SDK.GUI.GUIManager.OnWindowClosed += GUIManager_OnWindowClosed;
        

        CBQuestManager.OnQuestPending += CBQuestManager_OnQuestPending;
        CBQuestManager.OnQuestBegin += CbQuestManagerOnOnQuestBegin;
        CBQuestManager.OnQuestComplete += CBQuestManager_OnQuestComplete;
        CBQuestManager.OnQuestStage += CBQuestManager_OnQuestStage;
    }

    private void OnDestroy()
    {
        Mimenia.SDK.Player.OnBeforeLoad -= PlayerOnOnBeforeLoad;
        Mimenia.SDK.Player.OnAfterLoaded -= Player_OnAfterLoaded;
        Mimenia.SDK.Player.OnActiveChanged -= PlayerOnOnAfterLoaded;
        Mimenia.SDK.GUI.GUIManager.OnWindowOpened -= GUIManager_OnWindowOpened;
        Mimenia.SDK.GUI.GUIManager.OnWindowClosed -= GUIManager_OnWindowClosed;
        CBQuestManager.OnQuestPending -= CBQuestManager_OnQuestPending;
        CBQuestManager.OnQuestBegin -= CbQuestManagerOnOnQuestBegin;
        CBQuestManager.OnQuestComplete -= CBQuestManager_OnQuestComplete;
        CBQuestManager.OnQuestStage -= CBQuestManager_OnQuestStage;
    }

    

    private void PlayerOnOnBeforeLoad(Mimenia.SDK.Player _player, bool _b)
    {
        _newtList.Clear();
    }
    private void GUIManager_OnWindowClosed(Mimenia.SDK.GUI.WindowBase obj = null)
    {
        // The list stays hidden while AnyWindowsOpened(true, false) reports an open window.
        if (Mimenia.SDK.GUI.GUIManager.Instance.AnyWindowsOpened(true, false))
            return;

        if (Mimenia.SDK.Player.Active.IsCurrent())
        {
            questGuiList.gameObject.SetActive(true);
            // Showing the list again marks every button as no longer playing, so the next Reset is
            // free to rebuild.
            foreach (UiActiveQuestButton entry_ in questGuiList.entries)
                (entry_).isPlayAnim = false;
        }
    }
    private void GUIManager_OnWindowOpened(Mimenia.SDK.GUI.WindowBase obj = null)
    {
        // Windows with the Secondary flag leave the list visible; a null window, as passed from
        // PlayerOnOnAfterLoaded, hides it.
        if (obj != null && (obj.Settings & Mimenia.SDK.GUI.WindowBase.WindowSettings.Secondary) != 0)
        {
            return;
        }

        questGuiList.gameObject.SetActive(false);
    }

    /// <summary>
    /// Active player changes reuse the window handlers: the current player shows the list if no
    /// window is open, and any other player hides it.
    /// </summary>
    private void PlayerOnOnAfterLoaded(Mimenia.SDK.Player player)
    {
        if (player.IsCurrent())
        {

            GUIManager_OnWindowClosed();
        }
        else
        {

            GUIManager_OnWindowOpened();
        }
    }

    private void Player_OnAfterLoaded(Mimenia.SDK.Player arg1, bool arg2)
    {
        if (arg1.IsCurrent())
        {
            _newtList.Clear();
            Reset();
        }
        else
        {
            questGuiList.gameObject.SetActive(false);
        }
    }

    private void CBQuestManager_OnQuestStage(QuestActionsOrder questActionsOrder, QuestActions arg2)
    {
        Reset();
    }

    private void CBQuestManager_OnQuestComplete(QuestActionsOrder questActionsOrder)
    {
        if (questActionsOrder != null)
        {
            foreach (UiActiveQuestButton uiButton in questGuiList.entries)
            {
                // A finished quest that has a button plays that button's hide animation and skips
                // the rebuild. A null order, or one with no matching button, rebuilds the list
                // instead.
                if (uiButton != null && uiButton.QuestActionsOrder != null && uiButton.QuestActionsOrder.Equals(questActionsOrder))
                {
                    uiButton.HideAnim();
                    return;
                }
            }
        }
        Reset(questActionsOrder);
    }

    private void CBQuestManager_OnQuestPending(QuestData obj)
    {
        Reset(obj.Order);
    }

    private void CbQuestManagerOnOnQuestBegin(QuestActionsOrder questActionsOrder)
    {
        // Quests that begin within five seconds of scene load neither join the new list nor
        // trigger a rebuild.
        if (Time.timeSinceLevelLoad < 5f)
            return;

        // Only orders not marked IsLoaded add their quest to the new list before the rebuild.
        if (!questActionsOrder.IsLoaded)
        {

            _newtList.AddOnce(questActionsOrder.OwnerQuest);
        }
        Reset();
    }


    public void Reset(QuestActionsOrder current = null)
    {
        // The whole rebuild is skipped while any button still plays its animation;
        // GUIManager_OnWindowClosed clears those flags.
        foreach (UiActiveQuestButton entry_ in questGuiList.entries)
        {
            if (entry_.isPlayAnim)
                return;
        }
        questGuiList.Clear();
        List<QuestActionsOrder> questActionsOrder = new List<QuestActionsOrder>();


        foreach (CBQuestManager.QuestList entry_ in Mimenia.SDK.Player.Current.Quests.AllQuests)
        {
            questActionsOrder.AddRange(entry_.GetCurrents());
        }

        // j counts only shown buttons, so hidden or inactive orders leave no gaps. For example,
        // the orders visible, hidden, visible fill slots 0 and 1.
        int j = 0;
        for (int i = 0; i < questActionsOrder.Count; i++)
        {
            QuestActionsOrder q = questActionsOrder[i];


            if (q.Active == null)
            {
                continue;
            }
            bool status;
            // ForcedHidden and ForcedVisible override the stage; any other status shows the button
            // only for a conditional stage.
            switch (q.Active.WindowStatus)
            {
                case QuestActions.QuestWindowStatus.ForcedHidden:
                    status = false;
                    break;

                case QuestActions.QuestWindowStatus.ForcedVisible:
                    status = true;
                    break;

                default:
                    status = q.Active.IsConditionalStage;
                    break;
            }

            if (status)
            {
                bool isNew = false;
                if (_newtList != null)
                    isNew = _newtList.Contains(q.OwnerQuest);

                ((UiActiveQuestButton)questGuiList.getElement(j++)).Init(q, isNew);
            }
        }
    }
    public static void ResetList()
    {
        instance.Reset();
    }
    public void RemoveFromNew(QuestData order)
    {
        _newtList.Remove(order);
    }
}
