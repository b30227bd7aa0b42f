/*
 * An abstract map entity that holds at most one quest at a time. Completing, rejecting or silently
 * cancelling the quest each end in CompleteQuest, and the first two also raise static and
 * per-instance events. The view object is spawned from a shared "Mobs" pool. While the view is
 * enabled, the TownUnit found on it feeds OnStop, which raises arrival events and a quest
 * reminder. The quest is saved under "qst" and registered again with the player's tasks on load.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using UnityEngine;

[RequireComponent(typeof(ComponentMapObject))]
public abstract class EntityNPC : EntityBase
{
    /// <summary>
    /// Raised at the end of Init for each NPC, and from Destroy before base teardown, so listeners
    /// can track which NPCs are live.
    /// </summary>
    public static event Action<EntityNPC> OnNPCCreate;
    public static event Action<EntityNPC> OnNPCDestroy;

    /// <summary>
    /// Protected backing delegate so subclasses can raise it directly; the public remove accessor
    /// skips removal when nothing is subscribed, and the same pattern repeats for the other events
    /// below.
    /// </summary>
    protected static Action<EntityNPC, QuestInfo> onGlobalSold;
    public static event Action<EntityNPC, QuestInfo> OnGlobalSold { add { onGlobalSold += value; } remove { if (onGlobalSold != null) { onGlobalSold -= value; } } }

    protected static Action<EntityNPC, QuestInfo> onGlobalRejected;
    public static event Action<EntityNPC, QuestInfo> OnGlobalRejected { add { onGlobalRejected += value; } remove { if (onGlobalRejected != null) { onGlobalRejected -= value; } } }

    protected static Action<EntityNPC> onGlobalArrived;
    public static event Action<EntityNPC> OnGlobalArrived { add { onGlobalArrived += value; } remove { if (onGlobalArrived != null) { onGlobalArrived -= value; } } }

    /// <summary>
    /// Per-instance counterpart of onGlobalSold, raised right after the global one.
    /// </summary>
    protected Action<EntityNPC, QuestInfo> onSold;
    public event Action<EntityNPC, QuestInfo> OnSold { add { onSold += value; } remove { if (onSold != null) { onSold -= value; } } }

    protected Action<EntityNPC, QuestInfo> onRejected;
    public event Action<EntityNPC, QuestInfo> OnRejected { add { onRejected += value; } remove { if (onRejected != null) { onRejected -= value; } } }

    protected Action<EntityNPC> onArrived;
    public event Action<EntityNPC> OnArrived { add { onArrived += value; } remove { if (onArrived != null) { onArrived -= value; } } }

    /// <summary>
    /// In the shown code it is raised only with true, from OnStop and StartMoving, and only while
    /// the NPC holds a quest.
    /// </summary>
    protected static Action<EntityNPC, QuestInfo, bool> onQuestRemind;
    public static event Action<EntityNPC, QuestInfo, bool> OnQuestRemind { add { onQuestRemind += value; } remove { if (onQuestRemind != null) { onQuestRemind -= value; } } }

    protected TownUnit unit;

    public QuestInfo Quest { get; protected set; }
    /// <summary>
    /// True only while a quest is held and no move is in progress.
    /// </summary>
    public virtual bool IsWaitingForQuest { get { return Quest != null && !isMoving; } }
    /// <summary>
    /// Cleared by CompleteQuest and OnStop; OnStop raises the arrival events only while this is
    /// true.
    /// </summary>
    protected bool isMoving;
    protected ComponentMapObjectData map { get; private set; }
    
    protected override void Init()
    {
        base.Init();
        map = GetData<ComponentMapObjectData>();
        map.IsDynamic = true;
        map.IsDraggable = false;
        OnNPCCreate.Execute(this);
    }

    /// <summary>
    /// With no quest this returns false; otherwise the player's task list decides whether the
    /// quest's conditions are met.
    /// </summary>
    protected virtual bool CheckComplete() { 
        if(Quest == null)
            return false;
        return Controller.Player.Tasks.QuestComplete(Quest);
	}

    public virtual bool TryCompleteQuest() 
    {
        if(!CheckComplete())
            return false;

        // The quest is captured first because CompleteQuest nulls Quest before the events fire,
        // and TakeReward must run while Quest is still set.
        var temp = Quest;
        TakeReward();
        CompleteQuest();
        onGlobalSold.Execute(this, temp);
        onSold.Execute(this, temp);
		return true;
	}

    protected virtual void TakeReward()
	{
        // Each reward is added to the player's items with drop processing from the view object.
        foreach (var i in Quest.rewards)
            Player.Current.Items.AddItem(i.itemID, i.itemCount, ViewGameObject, StatisticTag.RECIPE, ProcessMethod.DROP, GetRewardVisibility(i));
	}

    protected virtual DisplayType GetRewardVisibility(QuestReward _reward) {
        var item =  ItemDatabase.instance.categorySettings.Find(t => t.category == _reward.Item.Category);
        // Hidden rewards and the experience item show no drop effect; any other reward uses its
        // category's effect, so a visible experience reward still yields NONE.
        return (_reward.visibility != QuestRewardVisibility.Hidden && _reward.itemID != ItemDatabase.instance.expId) ? item.DropEffect : DisplayType.NONE;
	}


    public virtual bool TryRejectQuest()
    {
        if (Quest == null)
            return false;
        // Captured before the reject call; if the task list refuses, the quest stays held and no
        // events fire.
        var temp = Quest;
        if (!Controller.Player.Tasks.QuestReject(Quest))
            return false;

        CompleteQuest();
        onGlobalRejected.Execute(this, temp);
        onRejected.Execute(this, temp);
		return true;
	}

    /// <summary>
    /// Silent quest rejection.
    /// </summary>
    public virtual bool CancelQuest()
    {
        if (Quest == null)
            return false;
        // The result of QuestCancel is not checked, and unlike TryRejectQuest no events are
        // raised.
        Controller.Player.Tasks.QuestCancel(Quest);
        CompleteQuest();
		return true;
	}

	/// <summary>
	/// Shared last step for complete, reject and cancel; it also resets the movement flag.
	/// </summary>
	protected virtual void CompleteQuest()
	{
		Quest = null;
        isMoving = false;
	}

    /// <summary>
    /// Attached to the unit's OnStop in OnViewEnable.
    /// </summary>
    protected virtual void OnStop(Unit _unit) {
        if(isMoving) {
            isMoving = false;
            map.IsClickableReset(this);
            onGlobalArrived.Execute(this);
            onArrived.Execute(this);
		}

        // The reminder needs a held quest, a subscriber and a non-null unit argument, and it fires
        // even when no move was pending.
        if(Quest != null && onQuestRemind != null && _unit != null) 
            onQuestRemind(this, Quest, true);
    }

	/// <summary>
	/// Base NPCs cannot be sent to a quest; subclasses override this.
	/// </summary>
	public virtual bool TrySendToQuest(bool _instant){
		return false;
	}

	protected override GameObject ViewObjectInstantiate(EntityData _entity)
    {
        SpawnPool pool;
        // The "Mobs" pool is created on the first spawn if it is missing.
        if (!PoolManager.Pools.TryGetValue("Mobs", out pool))
        {
            pool = PoolManager.Pools.Create("Mobs");
            pool.dontReparent = false;
        }
        PrefabPool prefab;
        // One prefab pool is kept per prefab name, preloading a single instance.
        if (!pool.prefabPools.TryGetValue(_entity.prefab.name, out prefab))
        {
            prefab = new PrefabPool(_entity.prefab.transform);
            prefab.preloadAmount = 1;
            pool.CreatePrefabPool(prefab);
        }

        var t = pool.Spawn(_entity.prefab.transform, Vector3.zero, Quaternion.identity);
        // Cached for pause, move and stop handling; if the spawned object has no TownUnit, those
        // calls do nothing.
        unit = t.GetComponent<TownUnit>();
        if(unit != null)
            unit.InitManual();
        
        return t.gameObject;
    }

	public override void Destroy(bool _isClearing = false, bool _removeViewObject = true)
	{
        // The quest is cancelled first, so it leaves the task list silently before destroy
        // listeners run.
        CancelQuest();
        OnNPCDestroy.Execute(this);
        base.Destroy(_isClearing, _removeViewObject);
    }

	protected override void ViewObjectDestructor()
    {
        // The entity link is cleared before the object goes back to the pool, so a reused instance
        // no longer points at this NPC.
        ViewObject.Entity = null;
        Bubbles.HideAll(ViewObjectTransform, false);
        SpawnPool pool;
        // The view is returned to the pool when the pool exists; otherwise base destruction
        // applies.
        if (PoolManager.Pools.TryGetValue("Mobs", out pool))
            pool.Despawn(ViewObjectTransform, pool.transform);
        else
            base.ViewObjectDestructor();
    }

	protected override void OnViewEnable()
	{
		base.OnViewEnable();
        // Subscribe and unsubscribe are paired with view enable and disable, so a pooled view does
        // not keep the handler.
        if(unit != null)
            unit.OnStop += OnStop;
	}

	protected override void OnViewDisable()
	{
		base.OnViewDisable();
        if (unit != null)
            unit.OnStop -= OnStop;
    }

	#region Serializable

	public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);
        // A saved quest is added back to the player's tasks; if the key is absent, Quest is left
        // as it was.
        var questData = JSONHelper.Get(_data, "qst", (JsonObject)null);
        if(questData != null)
            Quest = Player.Tasks.AddQuest(questData);
    }

    public override JsonObject Serialize()
    {
        var res = base.Serialize();
        // The key is written only while a quest is held.
        if (Quest != null)
            res["qst"] = Quest.Serialize();
        return res;
    }

    #region Pause

    public void Pause() {
        if (unit == null)
            return;
		// The pause flag is set before walking stops, and then the appearance is notified.
		unit.IsPaused = true;
        MoveStop();
        unit.appearance.OnPause();
    }

    /// <summary>
    /// Passing false clears the pause without resuming movement.
    /// </summary>
    public void Unpause(bool _startMoving = true) {
        if (unit == null)
            return;
		unit.IsPaused = false;
        if(_startMoving)
		    MoveStart();
    }

    #endregion

    #region Moving

    public void MoveStart() {
        StartMoving();
    }

    protected virtual void StartMoving()
    {
        // Does nothing without a unit or while it already walks; the base version starts no
        // walking and only raises the quest reminder.
        if (unit == null || unit.IsMoving)
            return;

        if (Quest != null && ViewObject != null)
            onQuestRemind.Execute(this, Quest, true);
    }
    public void MoveStop() {
        StopMoving();
    }

    protected virtual void StopMoving() {
        // Stops only a unit that is currently walking.
        if (unit == null || !unit.IsMoving)
			return;
		unit.StopWalking();
    }

	#endregion

	#endregion
}
