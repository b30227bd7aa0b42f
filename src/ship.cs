/*
 * Runs a port that hands out a batch of delivery requests, each backed by a quest, sends a ship
 * once every request is complete, and pays the batch's rewards when the port is selected. Generate
 * builds BoxCount requests from the RequestGenerator task. TrySendShip sets NextArriveTime from
 * the cooldown expression and starts a per-second wait coroutine on the view object, which summons
 * the ship back; ShipReturn then clears IsCollected. Selecting the port with the ship at home and
 * all requests complete calls TakeRewards, which pays out and regenerates after two seconds.
 * NextArriveTime, IsCollected and generatePending tie these steps, the view callbacks and
 * serialization together, and the two tutorial actions at the end wait on the port's events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mimenia;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Plugins.PushNotifications;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Tutorial;
using Pathfinding.Util;
using UnityEngine;

[RequireComponent(typeof(ComponentMapObject))]
public class EntityPort : EntityRepairable, ISender
{
    // Inspector settings
    [Header("Tasks")]
    [SerializeField, Id(typeof (TaskDatabase))] private int requestGenerator;
    /// <summary>
    /// Count of trips since the last date change; Deserialize resets it to 0 when the date has
    /// changed, and it feeds the "c" argument of the cooldown.
    /// </summary>
    [NonSerialized] public int SendCountToday;
    /// <summary>
    /// Lifetime trip count, the "C" argument of the cooldown; SendShip increments it before the
    /// cooldown is read.
    /// </summary>
    [NonSerialized] public int SendCount;
    
    /// <summary>
    /// Время прибытия.
    /// </summary>
    [NonSerialized] public long NextArriveTime;
    /// <summary>
    /// Handle of the arrival-polling coroutine, which runs on ViewObject, so it exists only while
    /// the view is enabled.
    /// </summary>
    private Coroutine waitRoutine;
    private DeskShipController shipController;
    /// <summary>
    /// True from TakeRewards until WaitAndGenerate has replaced the paid batch; OnViewEnable and
    /// Serialize both check it.
    /// </summary>
    private bool generatePending;

    /// <summary>
    /// Общее количество заказов в пак.
    /// </summary>
    public int BoxCount = 3;

    /// <summary>
    /// Запросы со склада
    /// </summary>
    public Request[] Requests = new Request[0];

    /// <summary>
    /// Время кулдауна
    /// </summary>
    [SerializeField, ExpressionArgument("C", 0, "Суммарное количество отправленных кораблей")]
    [ExpressionArgument("c", 0, "Количество кораблей, отплавленных за сегодня")]
    private Expression cooldown = new Expression("min( 60 + C * 60, 18000)");

    public event Action OnGenerate;
    public event Action<Request> OnRequestComplete;
    public event Action OnShipSend;
    public event Action OnGotReward;
    public event Action OnRewardTaken;
    public event Action OnShipReturn;
                
    /// <summary>
    /// Тачка отправляемая за заказами.
    /// </summary>
    public FlyingShip Ship { get; private set; }

    public int Level
    {
        get { return RepairInfo.Level; }
    }
    public bool IsAvailible
    {
        // Generate does nothing unless this holds or it is forced, so ports above the player's
        // level or still broken keep their old batch.
        get { return Level <= Player.level && IsRepaired; }
    }
    public TaskData RequestGenerator { get { return TaskDatabase.instance[this.requestGenerator]; } }
    public bool IsCollected { get; set; } = false;

    public int Cooldown
    {
        // With the default expression, only C matters: the first trip evaluates with C = 1, giving
        // 60 + 60 = 120 seconds, and from C = 299 the result stays capped at 18000.
        get { return cooldown.EvaluateToInt(new Expression.Arg("C", SendCount), new Expression.Arg("c", SendCountToday)); }
    }
    
    /// <summary>
    /// До прибытия.
    /// </summary>
    public int SecondsTillArrival
    {
        // 0 or negative means no trip pending, and a past arrival time clamps to 0; e.g.
        // NextArriveTime 1000 at Clocks.time 940 gives 60.
        get { return NextArriveTime <= 0 ? 0 : Mathf.Max(0, (int)(NextArriveTime - Clocks.time)); }
    }

    protected override void Init()
    {
        base.Init();

        var mapData = GetData<ComponentMapObjectData>();
        // The port stays fixed on the map, and its first selection goes to OnSelect.
        mapData.IsDraggable = false;
        mapData.OnSelectFirst += OnSelect;
    }

    public override void Start()
    {
        base.Start();
        // Removing before adding keeps a single subscription, because Deserialize subscribes the
        // same handler too.
        this.OnRepaired -= this.DidRepaired;
        this.OnRepaired += this.DidRepaired;
    }
    
    private void DidRepaired(EntityDatabase.IUnlockable _unlockable)
    {
        // Acts only once the repair has fully finished.
        if (!IsRepaired || this.IsRepairing)
            return;
        // The forced generation ignores the level check, and every new request is marked complete
        // with its quest finished, so the first batch can be collected straight away.
        this.Generate(true);
        foreach (var request in this.Requests)
        {
            request.IsComplete = true;
            this.Player.Tasks.QuestComplete(request.BaseQuest);
        }
        // Brings the ship home at once; ShipReturn then clears IsCollected.
        this.Ship.SpeedUp(this.ShipReturn);
    }

    /// <summary>
    /// Returns true only when rewards were taken or a ship-status text or window was shown.
    /// </summary>
    public bool OnSelect(bool isCurrent)
    {
        if (!isCurrent)
            return false;
        if (Level > Player.level)
        {
            SoaringText.instance.Init(Level);
            return false;
        }
        if (!IsRepaired)
            return false;

        // While the ship is at the port, a click pays out only when every request is complete.
        if (Ship.available)
        {
            if (IsAllCompleted())
            {
                TakeRewards();
                return true;
            }
            return false;
        }

        // The ship is away: a passed or negative arrival time shows the return text, and otherwise
        // the speed-up window opens.
        if (NextArriveTime < 0 || NextArriveTime < Clocks.time)
            SoaringText.instance.Init(Language.Get("ship_back"));
        else
            GUIManager.Instance.OpenWindow<UISpeedUpShip>();
        return true;
    }

    /// <summary>
    /// True as soon as any one request is complete, and false for an empty batch.
    /// </summary>
    public bool HaveCompleteQuests()
    {
        foreach (var request in this.Requests)
        {
            if (request.IsComplete)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Взять награды
    /// </summary>
    public bool TakeRewards()
    {
        // Blocks a second payout for the same batch until ShipReturn clears the flag.
        if (this.IsCollected)
            return false;
        var itemList = new List<Item>();
        foreach (var ordering in this.Requests)
            PlayerItems.AddItemsToListWithoutDuplicates(ordering.Rewards, itemList);
        
        // Checks capacity for the merged reward list before anything is added, so the whole batch
        // pays or nothing does; on rejection the storage extension UI is shown with the list.
        if (!this.Player.Items.CanAddItems(itemList, ProcessMethod.Reject))
        {
            UIExtendStorageInterface.Show(itemList);
            return false;
        }

        foreach (var ordering in this.Requests)
        {
            // The extra slot is for the experience item, added only when ExpReward is positive.
            List<Item> itemsToAdd = new List<Item>(ordering.Rewards.Length + 1);
            itemsToAdd.AddRange(ordering.Rewards);
            if (ordering.ExpReward > 0)
                itemsToAdd.Add(new Item(ItemDatabase.instance.exp, ordering.ExpReward));
            // Items fly out of the request's box on the ship controller, or from the ship when no
            // box matches.
            BoatBoxes box = this.shipController.GetBox(ordering);
            this.Player.Items.AddItems(itemsToAdd, box != null ? box.gameObject : this.Ship.gameObject, StatisticTag.RECIPE);
        }

        this.IsCollected = true;
        this.OnRewardTaken?.Execute();
        
        // Runs on the ship controller, so disabling the view stops it; OnViewEnable starts it
        // again while the regeneration is still pending.
        this.generatePending = true;
        this.shipController.StartCoroutine(this.WaitAndGenerate());
        return true;
    }

    private IEnumerator WaitAndGenerate()
    {
        // Setting Requests to null before Generate stops it from cancelling the quests of requests
        // that were already paid. Generate(false) still checks IsAvailible.
        yield return new WaitForSeconds(2);
        this.generatePending = false;
        this.Requests = null;
        this.Generate(false);
        this.OnGotReward?.Execute();
    }

    public override void Destroy(bool isClearing = false, bool removeViewObject = true)
    {
        base.Destroy(isClearing, removeViewObject);
    }
    
    public void ForceStart() 
    {
        this.DidRepaired(this);
    }
    
    /// <summary>
    /// An empty batch counts as all complete.
    /// </summary>
    public bool IsAllCompleted()
    {
        foreach (var order in Requests)
        {
            if (!order.IsComplete)
                return false;
        }
        return true;
    }

    // Генерация заказов
    public void Generate(bool forced = false)
    {
        if (!IsAvailible && !forced)
            return;
        if (this.Requests != null)
        {
            // Cancels the quests of the batch being replaced, so they do not stay in the player's
            // task list.
            foreach (var request in this.Requests)
                Player.Tasks.QuestCancel(request.BaseQuest);
        }
        // Resetting to 0 marks no trip pending, which SendShip requires.
        this.NextArriveTime = 0;
        // One new quest per box; with the default BoxCount of 3, three requests are generated.
        this.Requests = new Request[this.BoxCount];
        for (int i = 0; i < this.Requests.Length; i++)
        {
            QuestInfo quest = Player.Tasks.AddQuest(this.RequestGenerator);
            this.Requests[i] = new Request(quest);
        }
        this.OnGenerate?.Execute();
    }

    public bool TrySendShip()
    {
        // An empty Requests array passes this check.
        foreach (Request request in this.Requests)
            if (!request.IsComplete)
                return false;
        return this.SendShip();
    }

    private bool SendShip()
    {
        // Only Generate clears NextArriveTime back to 0, so each batch allows a single trip.
        if (NextArriveTime > 0)
            return false;

        SendCount++;
        SendCountToday++;
        
        NextArriveTime = Clocks.time + Cooldown;
        Ship.ReturnTime = NextArriveTime;
        Ship.Send();
        this.OnShipSend?.Execute();

        // The timer needs ViewObject; without a view, OnViewEnable resumes it later from
        // NextArriveTime.
        StartWaitTimer();

        Ship.StartCoroutine(this.PlaySound());
        return true;
    }

    public bool SpeedUp()
    {
        // Fails when no trip is pending or the arrival time has already passed.
        if (this.SecondsTillArrival <= 0)
            return false;
        // Arrival becomes now, so SecondsTillArrival reads 0, and SendShip still refuses because
        // the value stays positive.
        NextArriveTime = Clocks.time;
        if(this.Ship != null)
            this.Ship.SpeedUp(this.ShipReturn);
        // Stops the polling coroutine so it does not summon the ship a second time.
        this.StopWaitTimer();

        Ship.StopCoroutine(PlaySound());
        AudioController.Stop("car_engine");
        return true;
    }

    private void StopWaitTimer()
    {
        // The handle is cleared even when the view is gone and the coroutine cannot be stopped.
        if (waitRoutine != null && ViewObject != null)
            ViewObject.StopCoroutine(waitRoutine);
        waitRoutine = null;
    }

    /// <summary>
    /// Plays the engine sound for eight seconds of a trip.
    /// </summary>
    private IEnumerator PlaySound()
    {
        AudioController.Play("car_engine");
        
        yield return new WaitForSeconds(8);
        
        AudioController.Stop("car_engine");
    }
    
    private void StartWaitTimer()
    {
        if (ViewObject == null)
            return;
        if (waitRoutine != null)
            ViewObject.StopCoroutine(waitRoutine);
        waitRoutine = ViewObject.StartCoroutine(RWaitForTime());
    }

    private IEnumerator RWaitForTime()
    {
        // Waits one frame, then checks the clock once per second; on arrival it drops the handle
        // and summons the ship with ShipReturn as the callback.
        yield return null;
        WaitForSeconds wait = new WaitForSeconds(1);

        while (Clocks.time < NextArriveTime)
            yield return wait;
        waitRoutine = null;
        Ship.Summon(ShipReturn);
    }
    
    #region Visualisation
    protected override void OnViewEnable()
    {
        base.OnViewEnable();

        // Components are looked up again on every enable, because OnViewDisable clears them.
        shipController = this.GetViewComponentInChildren<DeskShipController>();
        Ship = this.GetViewComponentInChildren<FlyingShip>();
        // The regeneration coroutine ran on the previous controller and stopped with the view, so
        // it is started again here.
        if (generatePending && shipController != null)
            shipController.StartCoroutine(this.WaitAndGenerate());
        if (IsAvailible)
        {
            // A passed arrival time, including 0 when no trip was ever sent, brings the ship home
            // at once; a future one resumes the wait timer.
            if (Clocks.time > NextArriveTime)
                Ship.SpeedUp(ShipReturn);
            else if (NextArriveTime > 0)
                StartWaitTimer();
        }
    }

    public void ShipReturn()
    {
        // Reopens collection for the next completed batch.
        this.IsCollected = false;
        this.OnShipReturn?.Execute();
    }

    protected override void OnViewDisable()
    {
        // Dropping these references keeps later calls off a disabled view.
        shipController = null;
        Ship = null;
        StopWaitTimer();
    }
    #endregion

    #region Serialization

    /// <summary>
    /// Writes "rew" for requests, "s" and "st" for trip counts and "a" for the arrival time,
    /// leaving keys out so Deserialize falls back to its defaults.
    /// </summary>
    public override JsonObject Serialize()
    {
        JsonObject obj = base.Serialize();
        JsonArray arr = new JsonArray(Requests.Length);
        foreach (Request order in Requests)
            arr.Add(order.Serialize());
        // Collected requests still waiting for their regeneration are left out, so a load makes a
        // new batch (as for an old save without requests) instead of paying them again.
        if (!generatePending)
            obj["rew"] = arr;
        obj["s"] = SendCount;
        // Skipped on a date change, so the loaded daily count starts at 0.
        if (!Player.IsDateChangedNow)
            obj["st"] = SendCountToday;
        if (NextArriveTime > 0)
            obj["a"] = NextArriveTime;
        return obj;
    }

    public override void Deserialize(JsonObject data)
    {
        base.Deserialize(data);
        // A missing "a" means no trip pending.
        NextArriveTime = data.Get("a", 0L);
        SendCount = data.Get("s", 0);
        SendCountToday = Player.IsDateChanged ? 0 : data.Get("st", 0);
        JsonArray rewards = data.Get<JsonArray>("rew", null);
        
        if (rewards != null)
        {
            this.Requests = new Request[rewards.Count];
            for (int i = rewards.Count - 1; i >= 0; i--)
                this.Requests[i] = new Request((JsonObject) rewards[i]);
        }
        else
        {
            // Starting from an empty array gives Generate no quests to cancel before it forces a
            // new batch.
            this.Requests = new Request[0];
            this.Generate(true);
        }
        this.OnRepaired -= this.DidRepaired;
        this.OnRepaired += this.DidRepaired;
    }

    #endregion

    /// <summary>
    /// Returns null when no trip is pending; otherwise it returns a port notification carrying the
    /// seconds left.
    /// </summary>
    public Message PushMessage()
    {
        int seconds = this.SecondsTillArrival;
        if (SecondsTillArrival > 0)
            return new Message("port", seconds, "NOTIF_PORT");
        return null;
    }

    /// <summary>
    /// Заказ в поробозной порт.
    /// </summary>
    public class Request : ISerializable<JsonObject>
    {
        /// <summary>
        /// Товар.
        /// </summary>
        public Item Item;
        /// <summary>
        /// Готов к доставке?
        /// </summary>
        public bool IsComplete;
        /// <summary>
        /// Награда за опыт.
        /// </summary>
        public Int16 ExpReward;
        /// <summary>
        /// Награды за заказ.
        /// </summary>
        public Item[] Rewards;
        /// <summary>
        /// Связанный квест
        /// </summary>
        public QuestInfo BaseQuest;

        /// <summary>
        /// Keeps only the first task's item and splits the rewards: the experience reward goes to
        /// ExpReward and all others go to Rewards. For example, rewards of 50 experience and one
        /// coin item give ExpReward 50 and Rewards holding the coin item.
        /// </summary>
        public Request(QuestInfo quest)
        {
            if (quest.tasks.Count > 1)
                Debug.LogWarning("Train got a task with " + quest.tasks.Count + " requests. Only first item saved.");
            this.Item = quest.tasks.Count > 0 ? quest.tasks[0].Item : null;
            this.BaseQuest = quest;
            
            List<Item> rewards = new List<Item>(quest.rewards.Count);
            foreach (QuestReward questReward in quest.rewards)
            {
                if (questReward.Item.id == ItemDatabase.instance.expId)
                {
                    this.ExpReward = (short)questReward.itemCount;
                    continue;   
                }
                rewards.Add(questReward.Item);
            }
            
            this.Rewards = rewards.ToArray();
        }

        public Request(JsonObject data)
        {
            Deserialize(data);
        }

        /// <summary>
        /// "i" and "c" are left out when the item is null or the request is incomplete; "e", "r"
        /// and "q" are always written.
        /// </summary>
        public JsonObject Serialize()
        {
            JsonObject obj = new JsonObject();
            if (Item != null)
                obj["i"] = Item.Serialize();
            if (IsComplete)
                obj["c"] = true;
            obj["e"] = ExpReward;
            JsonArray arr = new JsonArray(Rewards.Length);
            for (int i = 0; i < Rewards.Length; i++)
                arr.Add(Rewards[i].Serialize());
            obj["r"] = arr;
            obj["q"] = this.BaseQuest.Serialize();
            return obj;
        }

        public void Deserialize(JsonObject data)
        {
            // Missing keys give defaults, and Rewards is never null after loading.
            Item = data.ContainsKey("i") ? new Item(data.Get("i", (JsonObject)null)) : null;
            IsComplete = data.Get("c", false);
            ExpReward = data.Get("e", (short)0);
            JsonArray arr = data.Get("r", (JsonArray)null);
            if (arr != null)
            {
                Rewards = new Item[arr.Count];
                for (int i = arr.Count - 1; i >= 0; i--)
                    Rewards[i] = new Item((JsonObject)arr[i]);
            }
            else Rewards = new Item[0];
            // A fresh quest is created even without "q", and its type is always set to Boat.
            this.BaseQuest = new QuestInfo();
            if(data.ContainsKey("q"))
                this.BaseQuest.Deserialize(data.Get("q", (JsonObject) null));
            this.BaseQuest.type = QuestType.Boat;
        }
    }
}

/// <summary>
/// Completes at once when there is no port, the batch is not fully complete, or it was already
/// collected; otherwise it completes on the port's OnRewardTaken and unsubscribes in End.
/// </summary>
public class TutorialActionPortCollect : TutorialAction
{
    public const string Name = "Behaviour/EntityPort/PortCollect";
    
    private EntityPort target;
    protected override void Begin()
    {
        target = (EntityPort) this.Owner.Targets.Find(t => t is EntityPort);
        if (target == null)
        {
            Debug.LogError("No ports found");
            Complete();
            return;
        }
        if (!target.IsAllCompleted() || target.IsCollected)
        {
            Complete();
            return;
        }

        target.OnRewardTaken += Complete;
    }

    protected override void End()
    {
        if (target != null)
        {
            target.OnRewardTaken -= Complete;
            target = null;
        }
    }
}

/// <summary>
/// Force-starts the first port among the targets, then completes when the ship returns; ForceStart
/// acts only if the port is repaired and not repairing.
/// </summary>
public class TutorialActionStartShip : TutorialAction
{
    public const string Name = "Behaviour/EntityPort/StartShip";
    
    private EntityPort targetPort;

    protected override void Begin()
    {
        this.targetPort = (EntityPort) this.Owner.Targets.Find(t => t is EntityPort);
        if (this.targetPort == null)
        {
            Debug.Log("Port is not found!");
            this.Complete();
            return;
        }

        this.targetPort.ForceStart();
        this.targetPort.OnShipReturn += this.Complete;
    }

    protected override void End()
    {
        if (this.targetPort != null)
        {
            this.targetPort.OnShipReturn -= this.Complete;
        }
    }
}
