/*
 * Runs a quest board on the map: it keeps an array of quest slots, fills the empty ones from a
 * task generator, and lets the player complete, reject or speed up quests. The board is usable
 * once the player reaches RequiredLevel and its linked station, if there is one, is repaired and
 * not being repaired; the station's final repair click regenerates every slot. A completed quest
 * either pays out at once or, with DoPendRewards, adds its rewards to Rewards until the board is
 * clicked. A rejected quest stays in its slot with a cooldown end time, and a coroutine checks
 * these every second, clearing and refilling slots as cooldowns end. An optional Vehicle on the
 * view gates reward collection and is sent off after each completion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using JetBrains.Annotations;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class EntityBoard : EntityBase
{
    /// <summary>
    /// Player level needed before the board unlocks; below it a click only passes this level to
    /// SoaringText.
    /// </summary>
    public int RequiredLevel = 1;
    [Tooltip("Здание, на факт ремонта которого опирается сущность")] [UnityEngine.SerializeField, Id(typeof(EntityDatabase))]
    int station;
    [Tooltip("Генератор заказов доски"), SerializeField, Id(typeof(TaskDatabase))]
    int taskGenerator;
    /// <summary>
    /// Cooldown after a rejection is 60 per player level, e.g. 300 at level 5, and is added to
    /// Clocks.time.
    /// </summary>
    [SerializeField, ExpressionArgument("L", 1d, "Уровень игрока")]
    Expression questRejectWait = new Expression("60 * L");
    [Tooltip("Количество возможных квестодателей"), SerializeField]
    int giverCount;
    /// <summary>
    /// Slot count grows with level and is capped at 9, e.g. level 8 gives min(9, 2 + 2) = 4 slots,
    /// and level 28 or higher gives 9.
    /// </summary>
    [Tooltip("Количество заказов, доступных на доске"), SerializeField,
     ExpressionArgument("L", 1d, "Уровень игрока")]
    Expression taskCount = new Expression("min(9, 2 + L * 0.25)");
    /// <summary>
    /// Rewards held back in pending mode, merged without duplicates and handed out by TakeRewards.
    /// </summary>
    public readonly List<Item> Rewards = new List<Item>();
    public bool DoPendRewards;
    EntityRepairable _station;
    
    ComponentMapObjectData map;

    public Vehicle Vehicle { get; private set; }

    public EntityRepairable Station
    {
        get
        {
            // The station is cached once found; while no matching entity exists, every access
            // repeats the lookup.
            if(_station != null) return _station;
            _station = Player.Entities.GetEntity(EntityDatabase.instance[station]) as EntityRepairable;
            return _station;
        }
    }

    public bool IsUnlocked => Player.level >= RequiredLevel && (Station == null || (Station.IsRepaired && !Station.IsRepairing));

    /// <summary>
    /// With no vehicle, or while the view is disabled and Vehicle is null, the board counts as
    /// available.
    /// </summary>
    public bool IsAvailable => Vehicle == null || Vehicle.available;

    public TaskData TaskGenerator => TaskDatabase.instance[taskGenerator];

    public virtual int TaskCount => taskCount.EvaluateToInt(new Expression.Arg("L", Player.level));

    /// <summary>
    /// Slots may hold null until GenerateTasks fills them; the view draws one icon per slot index.
    /// </summary>
    [NotNull] public QuestInfo[] Tasks { get; private set; }

    public event Action<EntityBoard, QuestInfo> OnQuestComplete;
    public event Action<EntityBoard, QuestInfo> OnQuestRejected;
    public event Action<EntityBoard> OnGenerateTasks;
    public event Action OnUnlocked;
    public event Action OnAvailable;
    public event Action OnBeforeCollectReward;
    public event Action OnBeforeRemoveItems;

    public event Action<bool> OnCollectReward;

    protected override void Init()
    {
        base.Init();
        // Starts as an empty array rather than null, keeping the NotNull contract until the slots
        // are sized.
        Tasks = new QuestInfo[0];
        Player.OnLevelUp += OnLvlUP;
        map = GetData<ComponentMapObjectData>();

        // Мы сами контроллируем момент когда здание может затребовать нажатие на выдачу квеста

        map.IsDraggable = false;
        map.OnSelectFirst += Clicked;
    }

    protected virtual bool Clicked(bool _b)
    {
        // Below the required level the click returns true after showing the level; otherwise it
        // returns whether pending rewards were collected.
        if (Player.level < RequiredLevel)
        {
            SoaringText.instance.Init(RequiredLevel);
            return true;
        }

        return TakeRewards();
    }

    public bool TakeRewards()
    {
        // There is nothing to collect, or the vehicle is away.
        if (Rewards.Count == 0 || !IsAvailable) return false;

        OnBeforeCollectReward?.Invoke();
        // If adding fails, Rewards is kept so a later click can retry; listeners get the outcome
        // through OnCollectReward.
        if (Player.Items.AddItems(Rewards, ViewGameObject, StatisticTag.RECIPE, ProcessMethod.Reject, DisplayType.Drop))
        {
            OnCollectReward?.Invoke(true);
            Rewards.Clear();
            return true;
        }

        OnCollectReward?.Invoke(false);
        return false;
    }

    void OwnerRepaired()
    {
        // Runs on the station's final repair click; the default override rejects and replaces any
        // existing quests.
        GenerateTasks();
        OnUnlocked?.Invoke();
        if (Vehicle != null) Vehicle.Summon();
    }

    public override void Start()
    {
        base.Start();
        if (Station != null)
        {
            Station.OnFinalClick += OwnerRepaired;
            Station.GetData<ComponentMapObjectData>().OnSelectSecond += OnClickOwner;
        }

        // Fills only empty slots, so quests restored by Deserialize are kept.
        GenerateTasks(false);
    }
    
    void OnClickOwner(bool _b) { map.OnObjectSelect(); }

    public override void Destroy(bool _isClearing = false, bool _removeViewObject = true)
    {
        Player.OnLevelUp -= OnLvlUP;
        // Uses the cached field rather than Station, so only the handlers hooked in Start are
        // removed and no lookup runs during teardown.
        if (_station != null)
        {
            _station.OnFinalClick -= OwnerRepaired;
            _station.GetData<ComponentMapObjectData>().OnSelectSecond -= OnClickOwner;
        }

        base.Destroy(_isClearing, _removeViewObject);
    }

    void OnLvlUP(Player _player)
    {
        if (_player != Player) return;
        // OnUnlocked fires only at the exact level that meets RequiredLevel, so later level-ups do
        // not repeat it; the refill then fills any extra slots the new level adds.
        if (RequiredLevel == Player.level && IsUnlocked) OnUnlocked?.Invoke();
        GenerateTasks(false);
    }

    public void TryCompleteQuest(QuestInfo _quest, GameObject _dropObject = null)
    {
        // In pending mode the quest's task items are charged through Payment and its rewards are
        // parked in Rewards; otherwise the items are exchanged at once and reported as collected.
        if (DoPendRewards)
        {
            OnBeforeRemoveItems?.Invoke();
            Pay(_quest);
        }
        else
        {
            _QuestHelper.TryExchangeItems(_quest, () =>
            {
                OnCollectReward?.Invoke(true);
                DoCompleteQuest(_quest);
            }, Player);
        }
    }

    void Pay(QuestInfo _quest) => Payment.Pay(_QuestHelper.ToItems(_quest.tasks), StatisticTag.BOARD_QUEST, delegate
    {
        PlayerItems.AddItemsToListWithoutDuplicates(_QuestHelper.ToItems(_quest.rewards), Rewards);
        DoCompleteQuest(_quest);
    }, null, Vehicle == null ? null : Vehicle.gameObject);

    void DoCompleteQuest(QuestInfo _quest)
    {
        Player.Tasks.QuestComplete(_quest);
        OnQuestComplete?.Invoke(this, _quest);
        if (Vehicle != null) Vehicle.Send();
        // The slot is freed before the refill so GenerateTasks puts a new quest there.
        Tasks.Replace(_quest, null);
        GenerateTasks(false);
    }

    public bool TryRejectQuest(QuestInfo _quest)
    {
        // If the quest system refuses the rejection, the slot and its time stay unchanged.
        if (!Player.Tasks.QuestReject(_quest)) return false;
        // The quest keeps its slot with a positive time, which RQuestWaiter, SpeedUp and the view
        // read as a running cooldown.
        _quest.time = Clocks.time + RejectTime;
        OnQuestRejected?.Invoke(this, _quest);
        if (ViewObject != null) ViewObject.StartCoroutine(RQuestWaiter());
        return true;
    }

    public int RejectTime => questRejectWait.EvaluateToInt(new Expression.Arg("L", Player.level));

    IEnumerator RQuestWaiter()
    {
        yield return null;
        var wait = new WaitForSeconds(1);
        while (true)
        {
            var has = false;
            var refresh = false;
            // Quests whose cooldown has ended get time -1 and a null slot; the loop repeats once
            // per second while any cooldown is still running.
            for (var i = Tasks.Length - 1; i >= 0; i--)
            {
                var rQuest = Tasks[i];
                if (rQuest != null && rQuest.time > 0)
                {
                    if (Clocks.time < rQuest.time) has = true;
                    else
                    {
                        rQuest.time = -1;
                        Tasks[i] = null;
                        refresh = true;
                    }
                }
            }

            if (refresh) GenerateTasks(false);
            if (!has) break;
            yield return wait;
        }
    }

    public void SpeedUp(QuestInfo _quest)
    {
        // Only quests still on cooldown can be sped up, and the gem price scales with the time
        // left.
        if (_quest.time < Clocks.time) return;
        Payment.Pay(new Item(Mimenia.SDK.Player.Current.Items.Gems.id, GamePricing.SpeedUpPrice(_quest.time - Clocks.time)),
            StatisticTag.BOARD_QUEST_SPEEDUP, delegate
            {
                Tasks[Tasks.IndexOf(_quest)] = null;
                GenerateTasks(false);
            }, null, Vehicle == null ? null : Vehicle.gameObject);
    }

    public void GenerateTasks(bool _overrideExisting = true)
    {
        if (!IsUnlocked) return;
        var count = TaskCount;
        var giveList = new List<int>();
        // Resizing keeps existing quests at their indexes, passing null to Get for the slots the
        // old array lacks.
        if (Tasks.Length != count)
        {
            var origin = Tasks;
            Tasks = new QuestInfo[count];
            for (var i = count - 1; i >= 0; i--) Tasks[i] = origin.Get(i, null);
        }

        foreach (var t in Tasks)
        {
            var t_ = t;
            if (t_ != null && t_.questGiver != 0) giveList.AddOnce(t_.questGiver);
        }

        // Checks ids 1 to giverCount against the givers in use and leaves the free ones. For
        // giverCount 4 with givers 2 and 3 in use, [2,3] becomes [2,3,1], then [3,1], then [1],
        // then [1,4].
        for (var i = 1; i <= giverCount; i++)
        {
            if (giveList.Contains(i)) giveList.Remove(i);
            else giveList.Add(i);
        }


        var refresh = false;
        for (var i = Tasks.Length - 1; i >= 0; i--)
        {
            var t = Tasks[i];
            // A filled slot is kept unless overriding was requested and the quest system accepts
            // the rejection.
            if (t != null && (!_overrideExisting || !Player.Tasks.QuestReject(t))) continue;
            t = Player.Tasks.AddQuest(TaskGenerator);
            t.questGiver = (byte) giveList.GetRandom();
            // Removing the chosen giver stops two new quests made in the same pass from sharing
            // it.
            giveList.Remove(t.questGiver);
            refresh = true;
            Tasks[i] = t;
        }

        if (refresh) OnGenerateTasks?.Invoke(this);
    }

    protected override void OnViewEnable()
    {
        base.OnViewEnable();
        Vehicle = GetViewComponentInChildren<Vehicle>();
        if (Vehicle != null)
        {
            Vehicle.onReturn += CallAvailable;
            if(IsUnlocked) Vehicle.Summon();
        }
        // The cooldown watcher is restarted with the view, since its coroutine runs on ViewObject.
        ViewObject.StartCoroutine(RQuestWaiter());
    }

    public void ForceSummon()
    {
        // The Vehicle is only found when the view is created, through OnViewEnable.
        if(Vehicle == null) ViewObjectCreate();
        if (Vehicle != null) Vehicle.Summon();
    }

    void CallAvailable() => OnAvailable?.Invoke();

    protected override void OnViewDisable()
    {
        base.OnViewDisable();
        if (Vehicle != null)
        {
            Vehicle.onReturn -= CallAvailable;
        }

        // Clearing the reference makes IsAvailable true while there is no view.
        Vehicle = null;
    }

    public override JsonObject Serialize()
    {
        var data = base.Serialize();
        data["t"] = _ISerializeableHelpers.Serialize(Tasks);
        // Pending rewards are saved only when there are any.
        if (Rewards.Count > 0) data["rew"] = _ISerializeableHelpers.Serialize(Rewards);
        return data;
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);
        var aTasks = JSONHelper.Get(_data, "t", (JsonArray) null);
        Tasks = new QuestInfo[aTasks.CountSafe()];
        // Each saved quest is registered again with the quest system; the null check covers a save
        // without the key.
        if (aTasks != null) for (var i = aTasks.Count - 1; i >= 0; i--) Tasks[i] = Player.Tasks.AddQuest((JsonObject) aTasks[i]);
        Rewards.Clear();
        Rewards.AddRange(_ISerializeableHelpers.Deserialize<Item>(_data, "rew"));

        var anyChanges = false;
        for (var i = Tasks.Length - 1; i >= 0; i--)
        {
            var quest = Tasks[i];

            // Drops quests whose cooldown has already passed or that have no tasks or no rewards;
            // empty slots also trigger the refill.
            if (quest == null || (quest.time > 0 && quest.time < Clocks.time) || quest.tasks.Count == 0 || quest.rewards.Count == 0)
            {
                if (quest != null)
                {
                    quest.time = -1;
                    Tasks[i] = null;
                }

                anyChanges = true;
                continue;
            }
        }

        if (anyChanges) GenerateTasks(false);
    }
}
