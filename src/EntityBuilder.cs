using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

/// <summary>
/// A building on its way to the map. Bought from the shop it is first a ghost the player drags to
/// a free spot; confirming pays its pack price and puts up the construction (a tent) for the
/// pack's build time; a tap on the finished construction opens the tent and puts the real
/// building in its place. It stands in for the building it makes: EntityData is that building's
/// entry, so its footprint, limits and quests are the building's.
/// </summary>
public class EntityBuilder : EntityBase, TentGenerator.ITent {
    /// <summary>
    /// A ghost was put on the map to be dragged.
    /// </summary>
    public static event Action<EntityBuilder> OnGlobalPlaced;
    /// <summary>
    /// The placement was confirmed and paid (true) or given up (false).
    /// </summary>
    public static event Action<EntityBuilder, bool> OnGlobalConfirm;
    /// <summary>
    /// The building was made: the new entity.
    /// </summary>
    public static event Action<EntityBase, bool> OnGlobalBuilt;

    public event Action<bool> OnConfirm;
    public event Action OnFinalClick;

    /// <summary>
    /// The building an instance is created for, read by its constructor.
    /// </summary>
    private static EntityData creating;

    private bool takeMoney;
    /// <summary>
    /// Taken out of the player's storage: placed free and at once, and off the storage list then.
    /// </summary>
    private bool fromStorage;
    private JsonObject packed;

    public EntityBuilder() {
        Entity = creating;
    }

    /// <summary>
    /// The building this one makes.
    /// </summary>
    public EntityData Entity { get; private set; }
    /// <summary>
    /// The shop pack it is bought under: price and build time.
    /// </summary>
    public EntityBuildData Pack { get; private set; }
    /// <summary>
    /// Placed and paid: the construction stands.
    /// </summary>
    public bool IsSet { get; private set; }

    public override EntityData EntityData {
        get { return Entity != null ? Entity : base.EntityData; }
    }

    private ComponentMapObjectData Map {
        get { return GetData<ComponentMapObjectData>(); }
    }

    private ComponentJobQueueData Job {
        get { return GetData<ComponentJobQueueData>(); }
    }

    /// <summary>
    /// The catalogue entry of the construction itself: the first entry whose behaviour is a
    /// builder.
    /// </summary>
    private static EntityData BuilderData {
        get {
            var entries = EntityDatabase.instance.GetByBehaviour<EntityBuilder>();
            return entries.Count > 0 ? (EntityData)entries[0] : null;
        }
    }

    #region Creation

    /// <summary>
    /// Puts a ghost of the building at the centre of the view and starts dragging it. Confirming
    /// the drag places it (paying the pack price when _takeMoney is set); cancelling removes it.
    /// </summary>
    public static EntityBuilder CreateDraggable(EntityData _entity, bool _takeMoney) {
        Vector3 position = GameCamera.instance != null ? GameCamera.instance.GetPivot() : Vector3.zero;
        var builder = Make(_entity, position, _takeMoney);
        if (builder == null) {
            return null;
        }
        builder.ViewObjectCreate();
        OnGlobalPlaced.Execute(builder);

        var map = builder.Map;
        if (map != null && map.mapObject != null) {
            map.mapObject.StartDrag(() => builder.Place(builder.takeMoney, true), builder.Cancel);
        }
        else {
            builder.Place(builder.takeMoney, true);
        }
        return builder;
    }

    /// <summary>
    /// Puts the construction of the building at the position at once, without dragging.
    /// </summary>
    public static EntityBuilder CreateStatic(EntityData _entity, Vector3 _position, bool _takeMoney) {
        var builder = Make(_entity, _position, _takeMoney);
        if (builder == null) {
            return null;
        }
        builder.ViewObjectCreate();
        builder.Place(_takeMoney, false);
        return builder;
    }

    private static EntityBuilder Make(EntityData _entity, Vector3 _position, bool _takeMoney) {
        var data = BuilderData;
        if (_entity == null || data == null) {
            Debug.LogError("Can't build " + (_entity == null ? "nothing" : _entity.name) + ": no builder entity in the database");
            return null;
        }

        EntityBuilder builder;
        creating = _entity;
        try {
            builder = (EntityBuilder)EntityBase.Create(data, _position);
        }
        finally {
            creating = null;
        }
        builder.takeMoney = _takeMoney;
        // A ghost is none of the player's buildings until it is placed, so its price and limits
        // are counted without it.
        builder.Controller.RemoveEntity(builder, true);
        builder.fromStorage = !_takeMoney && builder.Player.Entities.GetEntitiesInStorage(_entity.id).Count > 0;
        builder.Pack = _entity.GetPack(builder.Player);
        return builder;
    }

    #endregion

    #region Building

    protected override void Init() {
        base.Init();
        var job = Job;
        if (job != null) {
            job.OnProduceFinish += (_data, _job) => { CurrentEntityState = EntityState.IDLE; };
        }
        var map = Map;
        if (map != null) {
            map.OnSelectFirst += OnTap;
        }
    }

    /// <summary>
    /// The ghost's view is the construction's own prefab when it has one, else the building's.
    /// </summary>
    protected override GameObject ViewObjectInstantiate(EntityData _entity) {
        var own = EntityDataActual;
        return base.ViewObjectInstantiate(own != null && own.prefab != null ? own : _entity);
    }

    /// <summary>
    /// Confirms the spot: pays when asked, puts up the construction and starts its timer. A
    /// building without build time is made at once when _buildNow is set.
    /// </summary>
    private void Place(bool _charge, bool _buildNow) {
        if (IsSet) {
            return;
        }
        if (_charge && Pack != null && Pack.price > 0 && Pack.itemType != null) {
            Payment.Pay(new List<Item> { Pack.Item }, StatisticTag.BUY, () => DoPlace(_buildNow), Cancel, ViewGameObject);
            return;
        }
        DoPlace(_buildNow);
    }

    private void DoPlace(bool _buildNow) {
        if (IsSet || this == null) {
            return;
        }
        IsSet = true;
        Controller.AddEntity(this);
        takeMoney = false;

        int time = Pack != null ? Pack.time : Entity.GetBuildTime(Player);
        if (fromStorage) {
            Player.Entities.RemoveEntityFromStorage(Entity);
            time = 0;
        }
        var job = Job;
        if (time > 0 && job != null) {
            job.AddJob(time);
        }

        OnConfirm.Execute(true);
        OnGlobalConfirm.Execute(this, true);

        if (_buildNow && IsReady) {
            Build();
        }
    }

    private void Cancel() {
        if (IsSet || this == null) {
            return;
        }
        OnConfirm.Execute(false);
        OnGlobalConfirm.Execute(this, false);
        Destroy(false, true);
    }

    /// <summary>
    /// The construction's time is up.
    /// </summary>
    private bool IsReady {
        get {
            var job = Job;
            return IsSet && (job == null || !job.GotJob());
        }
    }

    /// <summary>
    /// Ends the construction's timer at once.
    /// </summary>
    public void BuildTimerComplete() {
        var job = Job;
        if (job != null && job.GotJob()) {
            job.DoCurrentJob();
        }
    }

    private bool OnTap(bool _isCurrent) {
        if (!IsSet) {
            return false;
        }
        if (!_isCurrent) {
            return true;
        }
        if (!IsReady) {
            WindowBase.Open<UIProgressInterface>().Open(this);
            return true;
        }
        OnFinalClick.Execute();
        if (ViewObject == null || ViewObject.GetComponent<TentGenerator>() == null) {
            Build();
        }
        return true;
    }

    /// <summary>
    /// Replaces the construction by the building, which takes over its spot, flip and any state
    /// packed into the builder, and pays the pack's experience.
    /// </summary>
    public void Build() {
        if (this == null || Entity == null) {
            return;
        }
        var data = PackedData;
        var position = ViewObjectWorldPosition;
        var map = Map;
        bool flipped = map != null && map.IsFlipped;
        var controller = Controller;
        var entity = Entity;
        var player = Player;

        Destroy(false, true);

        if (entity.Category == EntityCategory.Fence) {
            BuildFence(entity, position, player);
            return;
        }

        int reward = fromStorage ? 0 : entity.GetBuildReward(player);
        var built = Create(entity, position, null, controller);
        if (built == null) {
            return;
        }
        if (data != null) {
            built.Deserialize(data);
        }
        var builtMap = built.GetData<ComponentMapObjectData>();
        if (builtMap != null && flipped) {
            builtMap.SetFlipped(true, false);
        }
        built.ViewObjectCreate();
        built.OnBuilt();

        if (reward > 0) {
            player.Items.AddItem(ItemDatabase.instance.expId, reward, built.ViewGameObject, StatisticTag.BUY);
        }
        OnGlobalBuilt.Execute(built, true);
    }

    /// <summary>
    /// A fence is no entity of its own: it goes round the house it was dropped on (the house on
    /// that cell, or the one whose border the cell is), as the map allows a fence there.
    /// </summary>
    private static void BuildFence(EntityData _fence, Vector3 _position, Player _player) {
        var node = AstarPath.active.astarData.gridGraph.GetNearest(_position).node;
        var house = node == null ? null : node.mapObject;
        if (house == null || house.data.Entity.EntityData.Category != EntityCategory.House) {
            house = node == null ? null : node.GetMapObjectBySafetyNode();
        }
        if (house == null || Mimenia.SDK.Fences.HouseFenceBuilder.Instance == null) {
            return;
        }
        Mimenia.SDK.Fences.HouseFenceBuilder.Instance.AddFence(_fence, house.data.Entity.ID);
        int reward = _fence.GetBuildReward(_player);
        if (reward > 0) {
            _player.Items.AddItem(ItemDatabase.instance.expId, reward, house.gameObject, StatisticTag.BUY);
        }
    }

    #endregion

    #region Serialization

    /// <summary>
    /// State of a building packed back into a builder (set through JSONData); the builder's own
    /// saved form carries "tg".
    /// </summary>
    private JsonObject PackedData {
        get { return JSONData != null && !JSONData.ContainsKey("tg") ? JSONData : packed; }
    }

    public override JsonObject Serialize() {
        packed = PackedData;
        var data = base.Serialize();
        data["sId"] = EntityDataActual.id;
        data["tg"] = Entity.id;
        if (IsSet) {
            data["set"] = true;
        }
        if (packed != null) {
            data["js"] = packed;
        }
        return data;
    }

    public override void Deserialize(JsonObject _data) {
        var target = EntityDatabase.instance[JSONHelper.Get(_data, "tg", -1)];
        if (target != null) {
            Entity = target;
            Pack = target.GetPack(Player);
        }
        packed = JSONHelper.Get<JsonObject>(_data, "js", null);
        IsSet = JSONHelper.Get(_data, "set", false);
        base.Deserialize(_data);
    }

    #endregion
}
