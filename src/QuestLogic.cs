/*
 * Defines base classes for quest steps that run inside a tutorial stage tree. QuestLogic uses its
 * Root, when it is a QuestActions, as its owner, and listens to quest-manager begin and complete
 * events for that owner's Orders. Each instance's progress delegate also forwards to a static
 * global event. OnBegin prepares objectives, then either abandons or starts the step. The generic
 * subclass picks the objective that fits a level, saves it under "obj", and waits for a level-up
 * when none fits.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using JetBrains.Annotations;
using UnityEngine;

public abstract class QuestLogic : TutorialPrefab, ISerializable<JsonObject>
{
  [SerializeField, Tooltip("Иконка по умолчанию"), UsedImplicitly]
  [NotNull] protected Sprite DefaultIcon;

  protected Action onProgressUpdate;

  public QuestLogic()
  {
    IsLoaded = false;
    IsSkipped = false;
    // Every instance's delegate starts with this forwarder, so invoking onProgressUpdate also
    // passes this instance to OnGlobalProgressUpdate through Execute.
    onProgressUpdate += () => OnGlobalProgressUpdate.Execute(this);
  }

  public event Action OnProgressUpdate
  {
    add => onProgressUpdate += value;
    remove
    {
      if (onProgressUpdate != null)
        onProgressUpdate -= value;
    }
  }

  public static event Action<QuestLogic> OnGlobalProgressUpdate;

  /// <summary>
  /// Null whenever Root is not a QuestActions.
  /// </summary>
  protected QuestActions OwnerActions => Root as QuestActions;

  protected abstract void OnStart();

  protected virtual void OnOwnerEnd()
  {
  }

  protected virtual void OnQuestEnd()
  {
  }

  protected virtual void OnQuestBegin()
  {
    InitObjectives();
  }

  protected override void OnBegin()
  {
    base.OnBegin();
    InitObjectives();
    // ShouldAbandon runs after InitObjectives, so an override can inspect the prepared objectives.
    if (ShouldAbandon()) Abandon();
    else OnStart();
  }

  /// <summary>
  /// Параметры квеста.
  /// </summary>
  /// <returns>Описание цвет прогресса.</returns>
  public abstract QuestActions.Objective GetObjectivesInfo();

  public abstract void Show();

  public virtual JsonObject Serialize()
  {
    // Only a skipped step writes a key; otherwise the result is an empty object.
    var json = IsSkipped ? new JsonObject {{"skp", true}} : new JsonObject();

    return json;
  }

  protected bool IsLoaded { get; private set; }

  public virtual void Deserialize(JsonObject _data)
  {
    // IsLoaded records only whether saved data was supplied; "skp" falls back to false when
    // absent.
    IsLoaded = _data != null;
    IsSkipped = JSONHelper.Get(_data, "skp", false);
  }

  public bool IsSkipped { get; protected set; }

  public void Skip()
  {
    // A second call returns here, so Complete runs at most once through Skip.
    if (IsSkipped) return;
    IsSkipped = true;
    Complete();
  }

  public virtual void InitObjectives(bool _forced = false)
  {
  }

  public virtual bool ShouldAbandon()
  {
    return false;
  }

  public void Abandon()
  {
    // With no owner, only Complete runs; otherwise the owner's orders are marked complete and
    // stopped before the owner itself stops.
    if (OwnerActions != null)
    {
      if (OwnerActions.Orders != null)
      {
        OwnerActions.Orders.IsComplete = true;
        OwnerActions.Orders.Stop();
      }

      OwnerActions.Stop();
    }

    Complete();
  }

  [CanBeNull]
  public virtual string GetObjectivesCorrect()
  {
    return null;
  }

  [CanBeNull]
  public virtual Item[] GetBonusReward()
  {
    return null;
  }

  protected string GetItemHint(ItemData _item)
  {
    if (_item == null) return null;

    // With a producer, the hint is the "made_by" text plus the producer's capitalised name;
    // otherwise the item name plus "_info" is looked up.
    var producer = EntityDatabase.instance.GetProducer(_item.id);
    return producer != null
      ? Language.Get("made_by") + " " + producer.name.CapitalLocalize()
      : Language.Get(_item.name + "_info");
  }

  protected void ShowObject(IList<EntityData> _kinds, bool _showShop = true)
  {
    // Entities of all kinds are pooled; if none exist, the shop opens for the first kind only.
    if (_kinds == null || _kinds.Count == 0) return;

    var entities = new List<EntityBase>();
    foreach (var entityData in _kinds)
      entities.AddRange(Player.Current.Entities.GetEntities(entityData));

    if (entities.Count == 0)
    {
      if (_showShop) ShopWindow.Show(_kinds[0]);

      return;
    }

    ShowObject(entities);
  }

  protected void ShowObject(EntityData _kind, bool _showShop = true)
  {
    if (_kind == null) return;

    var entities = Player.Current.Entities.GetEntities(_kind);
    if (entities.Count == 0)
    {
      if (_showShop) ShopWindow.Show(_kind);

      return;
    }

    ShowObject(entities);
  }

  private static Vector3 ScaledSize([NotNull] EntityBase _ent)
  {
    var mapObject = _ent.GetSettings<ComponentMapObjectSettings>();

    // Keeps only the height: a WorldSize of (2,3,4) gives (0,3,0), and missing settings give
    // (0,1,0).
    return mapObject == null ? Vector3.up : Vector3.Scale(Vector3.up, mapObject.WorldSize);
  }

  protected void ShowObject(IList<EntityBase> _entity, bool _showShop = false)
  {
    if (_entity.Count == 0)
    {
      if (_showShop) ShopWindow.Show();

      return;
    }

    EntityBase ent;

    // An arrow is created only when none exists for the owner, pointing at the entity nearest the
    // camera; otherwise the first entity is shown.
    if (!FloatingGUI.DoesExists(OwnerActions))
    {
      ent = GameCamera.instance.FindNearest(_entity);
      FloatingGUI.ArrowShow(OwnerActions, ent.ViewObjectTransform, ScaledSize(ent));
    }
    else
      ent = _entity[0];

    OwnerActions.ShowObject(ent.ViewObjectTransform);
  }

  protected void ShowObject(EntityBase _entity, bool _showShop = false)
  {
    if (_entity == null)
    {
      if (_showShop) ShopWindow.Show();

      return;
    }

    OwnerActions.ShowObject(_entity.ViewObjectTransform);
  }

  protected void ShowObject(IList<GameObject> _objects)
  {
    if (_objects == null) return;

    ShowObject(GameCamera.instance.FindNearest(_objects));
  }

  protected void ShowObject(GameObject _object)
  {
    OwnerActions.ShowObject(_object == null ? null : _object.transform);
  }

  protected override void OnEnable()
  {
    base.OnEnable();

    if (Root != null)
      Root.OnStopEvent += OnStop;

    if (OwnerActions != null)
    {
      CBQuestManager.OnQuestBegin += CheckQuestBegin;
      CBQuestManager.OnQuestComplete += CheckQuestComplete;
      // A quest already in play when the component is enabled gets OnQuestBegin at once, since its
      // begin event has passed.
      if (Player.Current.Quests.IsPlaying(OwnerActions.OwnerQuest)) OnQuestBegin();
    }
    else
      OnQuestBegin();
  }

  /// <summary>
  /// Mirrors OnEnable; without an owner, disabling counts as the quest ending.
  /// </summary>
  protected virtual void OnDisable()
  {
    if (Root != null)
      Root.OnStopEvent -= OnStop;

    if (OwnerActions != null)
    {
      CBQuestManager.OnQuestBegin -= CheckQuestBegin;
      CBQuestManager.OnQuestComplete -= CheckQuestComplete;
    }
    else
      OnQuestEnd();
  }

  private void CheckQuestComplete(QuestActionsOrder _questActionsOrder)
  {
    // Ignores events for other owners' orders.
    if (_questActionsOrder == OwnerActions.Orders) OnQuestEnd();
  }

  private void CheckQuestBegin(QuestActionsOrder _questActionsOrder)
  {
    if (_questActionsOrder == OwnerActions.Orders) OnQuestBegin();
  }

  private void OnStop(ITutorialStageController _tutorialStageController)
  {
    OnOwnerEnd();
  }

  protected override bool ContinueOnEmpty()
  {
    return false;
  }

  public virtual void Refresh()
  {
  }
}

public abstract class QuestLogic<TObj> : QuestLogic where TObj : Objective, new()
{
  [SerializeField, UsedImplicitly] private bool singleObjective = false;

  [SerializeField, UsedImplicitly] protected List<TObj> Objectives = new List<TObj>();

  private TObj obj;

  protected TObj Obj => obj;

  /// <summary>
  /// Scans from the end and returns the last objective whose Level is at most the given level. With
  /// levels 1, 5, 10 and level 7, the level-5 objective is chosen; at level 0 none is.
  /// </summary>
  private TObj GenerateQuest(int _level)
  {
    if (Objectives == null || Objectives.Count == 0)
    {
      Debug.LogError("Quests Branch/Linear does not have any objectives!");
      return null;
    }

    for (var i = Objectives.Count - 1; i >= 0; i--)
      if (Objectives[i].Level <= _level)
        return Objectives[i];
    return null;
  }

  public override void InitObjectives(bool _forced = false)
  {
    // Both OnGenerate hooks run even when no objective matched.
    if (obj == null || _forced)
    {
      GenerateQuest();

      if (obj != null) obj.OnGenerate();

      OnGenerate();
    }
  }

  private void GenerateQuest()
  {
    var actions = Root as QuestActions;
    // A positive LevelFixed overrides the player's level.
    obj = GenerateQuest(actions == null || actions.LevelFixed <= 0 ? Player.Current.level : actions.LevelFixed);
  }

  protected virtual void OnGenerate()
  {
  }

  /// <summary>
  /// Sealed and does not call base.OnBegin. When no objective fits, the step waits for a level-up.
  /// </summary>
  protected sealed override void OnBegin()
  {
    InitObjectives();

    AddPause();

    if (obj != null)
    {
      if (ShouldAbandon()) Abandon();
      else OnStart();
    }
    else
      Player.OnLevelUp += OnLvlUP;
  }

  protected override void OnQuestBegin()
  {
    InitObjectives();
  }

  private void OnLvlUP(Player _player)
  {
    // Unsubscribes first, so the handler fires once per wait. Clearing obj makes InitObjectives
    // regenerate for the new level; OnBegin may subscribe again if nothing fits yet.
    Player.OnLevelUp -= OnLvlUP;

    obj = null;

    OnBegin();
  }

  public override JsonObject Serialize()
  {
    var json = base.Serialize();

    var objJson = obj == null ? null : obj.Serialize();
    // The "obj" key is written only when an objective exists and returns data.
    if (objJson != null) json["obj"] = objJson;

    return json;
  }

  public override void Deserialize(JsonObject _data)
  {
    // Picks the level-matched objective first, so saved data is applied onto it. Saved data with
    // no match creates a fresh TObj.
    GenerateQuest();

    base.Deserialize(_data);

    var objData = JSONHelper.Get<JsonObject>(_data, "obj");
    if (objData != null && obj == null) obj = new TObj();

    if (obj != null) obj.Deserialize(objData);
  }
}
