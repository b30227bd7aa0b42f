/*
 * Tutorial step that waits until the first EntityBoard among its targets is available and holds a
 * ready quest. It checks again when items change, tasks are generated or the board becomes
 * available, and it can grant, once, the items one quest still lacks so the step cannot stall.
 * With no board it logs an error and completes at once.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tutorial;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class TutorialConditionEntityBoardReady : TutorialCondition
{
    public const string Name = "Behaviour/EntityBoard_Ready";
    [Tooltip("Добавляет игроку предметы для выполнения квеста если нету ни одного квеста, который он бы мог выполнить")] public bool AddLackingItems;

    public bool ContinueIfAlreadyDone = true;

    EntityBoard mng;
    bool addLacking;

    protected override void Begin()
    {
        foreach (var pTarget in Owner.Targets)
        {
            mng = pTarget as EntityBoard;
            if(mng != null) break;
        }
        
        if (mng == null)
        {
            Debug.LogError("No EntityBoard selected");
            Complete();
            return;
        }

        Mimenia.SDK.Player.Current.Items.ItemsUpdatedEvent += Check;
        mng.OnGenerateTasks += Check;
        if (!mng.IsAvailable)
        {
            mng.OnAvailable += Check;
            // Returning early skips copying AddLackingItems and the first check, so only the
            // events check later.
            return;
        }
        
        addLacking = AddLackingItems;
        // With ContinueIfAlreadyDone off, a quest that is already ready completes the step only
        // after some event triggers a check.
        if (ContinueIfAlreadyDone) Check(0, 0, StatisticTag.RESERVED);
    }

    void Check(EntityBoard _entityBoard) { Check(0, 0, StatisticTag.RESERVED); }

    void Check() { Check(0, 0, StatisticTag.RESERVED); }

    void Check(int _pId, int _pCount, StatisticTag pStatisticTag)
    {
        // Readiness is not checked while the vehicle is away.
        if (!mng.IsAvailable) return;
        foreach (var q in mng.Tasks)
        {
            if (q == null || !q.ready) continue;

            Complete();
            return;
        }

        if (addLacking)
        {
            var q = System.Array.Find(mng.Tasks, _q => _q != null);
            if (q == null)
            {
                Debug.LogError("No active quests for " + mng.name);
                return;
            }

            var rArr = new Item[q.tasks.Count];
            for (var i = rArr.Length - 1; i >= 0; i--) rArr[i] = (Item) q.tasks[i];
            Mimenia.SDK.Player.Current.Items.AddItems(Mimenia.SDK.Player.Current.Items.NotEnought(rArr), null, StatisticTag.TUTORIAL,
                ProcessMethod.NoCheck, DisplayType.Normal);
            // The flag is cleared before the repeat check, so the items are granted only once.
            addLacking = false;
            Check(0, 0, StatisticTag.RESERVED);
        }
    }

    protected override void End()
    {
        // Begin completes at once without a board, before anything was subscribed.
        if (mng == null) return;
        Mimenia.SDK.Player.Current.Items.ItemsUpdatedEvent -= Check;
        mng.OnGenerateTasks -= Check;
        // Removing a handler that was never added has no effect in C#, so this also covers the
        // case where Begin never subscribed here.
        mng.OnAvailable -= Check;
    }
}
