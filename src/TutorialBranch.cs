/*
 * Holds an ordered list of child stages, each added as a hidden component on the same GameObject
 * and linked back to this branch as its Owner. Stage count, costs, reset and link repair all walk
 * this list. Target lists and conditions come from the Owner unless private target storage is
 * switched on. Running the stages, through StateChange and TryContinue, is left to subclasses.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public abstract class TutorialBranch<T> : TutorialAction, ITutorialStageController where T : TutorialStage
{
  /// <summary>
  /// Index into Stages of the running stage; any value outside 0..Count-1 means there is no current
  /// stage.
  /// </summary>
  protected int stageIndex;
  /// <summary>
  /// When true, OnEnable gives this branch its own empty target lists, so Targets and UITargets
  /// stop falling back to the Owner's lists.
  /// </summary>
  [SerializeField]
  [HideInInspector]
  [TooltipAttribute("Если истина - компонент использует собственный список целей вместо списка целей родителя")]
  private bool privateTargetStorage;
  [NonSerialized]
  public List<EntityBase> targets;
  [NonSerialized]
  public List<UnityEngine.GameObject> uiTargets;
  [HideInInspector]
  public List<T> Stages = new List<T>();

  public virtual Mimenia.SDK.Tutorial.TutorialStage currentStage
  {
    get
    {
      // For example, with three stages an index of -1 or 3 gives null rather than throwing.
      return this.stageIndex < 0 || this.stageIndex >= this.Stages.Count ? default (T) : this.Stages[this.stageIndex];
    }
    protected set
    {
      // IndexOf gives -1 for null or for a stage not in Stages, so assigning such a value clears
      // the current stage.
      this.stageIndex = this.Stages.IndexOf(value as T);
    }
  }

  public bool IsWeak
  {
    get
    {
      return this.Owner.IsWeak;
    }
    set
    {
      this.Owner.IsWeak = value;
    }
  }

  /// <summary>
  /// Adds up the children's costs and skips null entries, so an empty branch costs 0.
  /// </summary>
  public override int GetCost()
  {
    int cost = 0;
    using (List<T>.Enumerator enumerator = this.Stages.GetEnumerator())
    {
      while (enumerator.MoveNext())
      {
        T current = enumerator.Current;
        if (current != null)
          cost += current.GetCost();
      }
    }
    return cost;
  }

  public virtual Mimenia.SDK.Tutorial.TutorialStage AddStage(Type _type, int _position = -1)
  {
    // The direct cast throws if _type is not a TutorialStage; the stage is hidden in the inspector
    // and reached only through this list.
    Mimenia.SDK.Tutorial.TutorialStage tutorialStage = (Mimenia.SDK.Tutorial.TutorialStage) this.gameObject.AddComponent(_type);
    tutorialStage.hideFlags = HideFlags.HideInInspector;
    tutorialStage.Owner = this;
    // A negative position appends; otherwise Insert shifts later stages up, and a position past
    // Count throws.
    if (_position < 0)
      this.Stages.Add(tutorialStage as T);
    else
      this.Stages.Insert(_position, tutorialStage as T);
    return tutorialStage;
  }

  public TP AddStage<TP>(int _position = -1) where TP : Mimenia.SDK.Tutorial.TutorialStage
  {
    return (TP) this.AddStage(typeof (TP), _position);
  }

  protected Mimenia.SDK.Tutorial.TutorialStage LastStage()
  {
    if (this.Stages.Count == 0)
      return null;
    return this.Stages[this.Stages.Count - 1];
  }

  public void RemoveStage(Mimenia.SDK.Tutorial.TutorialStage _stage)
  {
    // The stage is destroyed only if it was actually in this branch's list.
    if (!this.Stages.Remove(_stage as T))
      return;
    _stage.Destroy();
  }

  public void RemoveStage(int _position)
  {
    // Throws for an index outside the list.
    this.RemoveStage(this.Stages[_position]);
  }

  public void UpdateFromObjects()
  {
  }

  public List<EntityBase> Targets
  {
    get
    {
      // Falls back to the Owner's list while no private list was made in OnEnable.
      return this.targets ?? this.Owner.Targets;
    }
  }

  public List<UnityEngine.GameObject> UITargets
  {
    get
    {
      return this.uiTargets ?? this.Owner.UITargets;
    }
  }

  public List<Func<bool>> Conditions
  {
    get
    {
      return this.Owner.Conditions;
    }
  }

  public abstract event Action<ITutorialStageController> OnStartEvent;

  public abstract event Action<ITutorialStageController> OnStopEvent;

  public override void ResetComplete()
  {
    base.ResetComplete();
    // Resets this branch first, then each child in list order.
    using (List<T>.Enumerator enumerator = this.Stages.GetEnumerator())
    {
      while (enumerator.MoveNext())
        enumerator.Current.ResetComplete();
    }
  }

  public Transform GetNode()
  {
    return this.View.Transform;
  }

  /// <summary>
  /// Repairs the stage links before any private target lists are made.
  /// </summary>
  protected virtual void OnEnable()
  {
    this.RefreshLinks();
    if (!this.privateTargetStorage)
      return;
    this.targets = new List<EntityBase>();
    this.uiTargets = new List<UnityEngine.GameObject>();
  }

  public abstract void StateChange(Mimenia.SDK.Tutorial.TutorialStage _stage);

  public abstract void TryContinue();

  public void RefreshLinks()
  {
    // Walks backwards so RemoveAt does not shift the entries still to be visited.
    for (int index = this.Stages.Count - 1; index >= 0; --index)
    {
      T stage = this.Stages[index];
      if (stage == null)
      {
        this.Stages.RemoveAt(index);
        Debug.LogWarning("Empty link at pos " + index + " for " + this);
      }
      else
      {
        // Resets each child's Owner to this branch and repairs nested branches in turn.
        stage.Owner = this;
        (stage as ITutorialStageController)?.RefreshLinks();
      }
    }
  }

  public List<ITutorialStage> GetStages()
  {
    // Returns a new list, so changing it does not change Stages.
    List<ITutorialStage> tutorialStageList = new List<ITutorialStage>(this.Stages.Count);
    foreach (T stage in this.Stages)
      tutorialStageList.Add(stage);
    return tutorialStageList;
  }
}
