/*
 * Starts every child linear branch together and finishes when its children are done. AnyIsFine
 * chooses whether all children must complete or any one is enough. TryContinue makes that check,
 * and End stops any child still running.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public sealed class TutorialParallel : TutorialBranch<TutorialPrefab>
{
  public const string Name = "Branch/Parallel";
  [TooltipAttribute("Если истина, то достаточно завершения одной из веток для перехода к следующему этапу")]
  public bool AnyIsFine;

  public override event Action<ITutorialStageController> OnStartEvent;

  public override event Action<ITutorialStageController> OnStopEvent;

  /// <summary>
  /// No single stage is current while the children run side by side.
  /// </summary>
  public override Mimenia.SDK.Tutorial.TutorialStage currentStage
  {
    get
    {
      return null;
    }
  }

  protected override void Begin()
  {
    this.OnStartEvent.Execute<ITutorialStageController>(this);
    // With no children the branch completes at once.
    if (this.Stages.Count == 0)
    {
      this.Complete();
    }
    else
    {
      using (List<TutorialPrefab>.Enumerator enumerator = this.Stages.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          enumerator.Current.StageBegin();
          // Stops starting further children once this branch has already completed during an
          // earlier child's start.
          if (this.IsComplete)
            break;
        }
      }
    }
  }

  protected override void End()
  {
    // Releases any camera restriction held under this branch.
    GameCamera.Disallow(this);
    GameCamera.Unblock(this);
    using (List<TutorialPrefab>.Enumerator enumerator = this.Stages.GetEnumerator())
    {
      while (enumerator.MoveNext())
      {
        TutorialPrefab current = enumerator.Current;
        // Only children that have not completed are ended.
        if (!current.IsComplete)
          current.StageEnd();
      }
    }
    this.OnStopEvent.Execute<ITutorialStageController>(this);
  }

  /// <summary>
  /// Children run on their own, so there is no stage to switch here.
  /// </summary>
  public override void StateChange(Mimenia.SDK.Tutorial.TutorialStage _stage)
  {
  }

  /// <summary>
  /// With three children, two of them complete, the branch waits when AnyIsFine is false and
  /// completes when it is true. With no children it completes only when AnyIsFine is false.
  /// </summary>
  public override void TryContinue()
  {
    if (!this.AnyIsFine)
    {
      using (List<TutorialPrefab>.Enumerator enumerator = this.Stages.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          if (!enumerator.Current.IsComplete)
            return;
        }
        this.Complete();
      }
    }
    else
    {
      using (List<TutorialPrefab>.Enumerator enumerator = this.Stages.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          if (enumerator.Current.IsComplete)
          {
            this.Complete();
            break;
          }
        }
      }
    }
  }
}
