/*
 * Runs its stages one at a time in list order, with stageIndex marking the running stage. Begin
 * snapshots the stage list, and End destroys any stage added while running and then restores that
 * snapshot. TryContinue moves to the next stage and skips stages that are already complete. At the
 * end of the list it asks OnStageChangedLast whether to finish, run the hook again or pause.
 * StateChange jumps straight to a given stage instead.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Tutorial;
using UnityEngine;
using Object = UnityEngine.Object;

public class TutorialPrefab : TutorialBranch<TutorialStage>
{
  public const string Name = "Branch/Linear";
  /// <summary>
  /// Set when OnStageChangedLast returns Stop; the next TryContinue then skips advancing and
  /// resumes at the current index.
  /// </summary>
  private bool paused;
  /// <summary>
  /// Copy of Stages taken at Begin and restored by End; null while not running.
  /// </summary>
  private List<TutorialStage> sourceStages;

  protected string instanceName
  {
    get
    {
      // A quest root gives quest id, position of its actions in Orders (-1 without Orders), then
      // Autoname, joined by underscores. A TutorialBase root uses the first four characters of its
      // name instead.
      QuestActions questActions = this.Root as QuestActions;
      if (questActions != null)
      {
        string[] strArray = new string[5];
        int index1 = 0;
        string str1 = questActions.OwnerQuest.id.ToString();
        strArray[index1] = str1;
        int index2 = 1;
        string str2 = "_";
        strArray[index2] = str2;
        int index3 = 2;
        int num = !(questActions.Orders != null) ? -1 : questActions.Orders.Acts.IndexOf(questActions);
        string str3 = num.ToString();
        strArray[index3] = str3;
        int index4 = 3;
        string str4 = "_";
        strArray[index4] = str4;
        int index5 = 4;
        string str5 = this.Autoname();
        strArray[index5] = str5;
        return string.Concat(strArray);
      }
      TutorialBase tutorialBase = this.Root as TutorialBase;
      if (tutorialBase != null)
        return tutorialBase.name.Substring(0, 4) + "_" + this.Autoname();
      return this.name;
    }
  }

  public override event Action<ITutorialStageController> OnStartEvent;

  public override event Action<ITutorialStageController> OnStopEvent;

  protected TutorialAction AddDialog(StringLocale _string, bool _hideNextButton, UITutorialInterface.TutorialPosition _position = UITutorialInterface.TutorialPosition.TopLeft, bool _doNotWait = false, UnityEngine.GameObject _speaker = null)
  {
    // An unassigned string adds a weak dialog-close stage instead of a dialog.
    if (!_StringLocale.IsAssigned(_string))
    {
      TutorialStageDialogClose dialogClose = this.AddStage<TutorialStageDialogClose>(-1);
      dialogClose.Weak = true;
      return dialogClose;
    }
    TutorialStageDialog dialog = this.AddStage<TutorialStageDialog>(-1);
    dialog.SpeakerObject = _speaker;
    dialog.Text = _string;
    dialog.HideNextButton = _hideNextButton;
    dialog.Position = _position;
    dialog.DoNotWait = _doNotWait;
    return dialog;
  }

  protected void AddPause()
  {
    this.AddStage<TutorialActionPause>(-1);
  }

  public override int GetCost()
  {
    // While playing, the emptiness check uses the snapshot, so stages added at run time do not
    // matter. An empty branch counts as 2.
    if (this.IsPlaying)
      return this.sourceStages == null || this.sourceStages.Count <= 0 ? 2 : base.GetCost();
    return this.Stages.Count <= 0 ? 2 : base.GetCost();
  }

  protected sealed override void Begin()
  {
    this.sourceStages = new List<TutorialStage>(this.Stages);
    this.OnStartEvent.Execute<ITutorialStageController>(this);
    this.OnBegin();
    // An empty branch goes through TryContinue, which lets OnStageChangedLast add stages or pause.
    // With ContinueOnEmpty false, the index is set to 0 but no stage exists, so nothing starts.
    if (this.Stages.Count == 0 && this.ContinueOnEmpty())
    {
      this.TryContinue();
    }
    else
    {
      this.paused = false;
      this.stageIndex = 0;
      if (this.currentStage != null)
        this.currentStage.StageBegin();
    }
  }

  protected virtual bool ContinueOnEmpty()
  {
    return true;
  }

  protected sealed override void End()
  {
    if (this.currentStage != null)
      this.currentStage.StageEnd();
    GameCamera.Disallow(this);
    GameCamera.Unblock(this);
    this.OnEnd();
    this.OnStopEvent.Execute<ITutorialStageController>(this);
    // Setting null stores -1, clearing the current stage.
    this.currentStage = null;
    if (this.sourceStages == null)
      return;
    // Backwards over the live list, destroying only stages that are not in the snapshot before the
    // snapshot is put back.
    for (int index = this.Stages.Count - 1; index >= 0; --index)
    {
      if (!this.sourceStages.Contains(this.Stages[index]))
        this.Stages[index].Destroy();
    }
    this.Stages.Clear();
    this.Stages.AddRange(this.sourceStages);
    this.sourceStages = null;
  }

  protected virtual void OnBegin()
  {
  }

  protected virtual void OnEnd()
  {
  }

  protected virtual TutorialPrefab.StateRes OnStageChangedLast()
  {
    return TutorialPrefab.StateRes.Continue;
  }

  protected virtual void OnStageChanged(TutorialStage _completeStage)
  {
  }

  /// <summary>
  /// Ends the running stage and jumps to _newStage. Every stage after it has its completion reset
  /// so it can run again. A null stage or one not in the list gives no current stage, so the branch
  /// completes.
  /// </summary>
  public override void StateChange(TutorialStage _newStage)
  {
    if (this.currentStage != null)
    {
      this.currentStage.StageEnd();
      this.OnStageChanged(this.currentStage);
    }
    this.currentStage = _newStage;
    for (int index = this.stageIndex + 1; index < this.Stages.Count; ++index)
      this.Stages[index].ResetComplete();
    if (this.currentStage != null)
    {
      this.currentStage.StageBegin();
    }
    else
    {
      this.currentStage = null;
      this.Complete();
    }
  }

  /// <summary>
  /// With three stages and index 2 running, the stage ends and the index becomes 3, which equals
  /// Count, so the end hook is asked. Continue completes the branch, unless the hook added a stage,
  /// which then starts. Repeat asks the hook again, and Stop pauses.
  /// </summary>
  public override void TryContinue()
  {
    if (!this.paused)
    {
      // Checks the plain reference, not Unity's overloaded null test.
      if (!object.ReferenceEquals(this.currentStage, null))
      {
        this.currentStage.StageEnd();
        this.OnStageChanged(this.currentStage);
        ++this.stageIndex;
      }
      if (this.stageIndex == this.Stages.Count)
      {
        TutorialPrefab.StateRes stateRes;
        do
        {
          stateRes = this.OnStageChangedLast();
        }
        while (stateRes == TutorialPrefab.StateRes.Repeat);
        if (stateRes == TutorialPrefab.StateRes.Stop)
        {
          this.paused = true;
          return;
        }
      }
    }
    this.paused = false;
    if (this.stageIndex >= 0 && this.stageIndex < this.Stages.Count)
    {
      this.currentStage = this.Stages[this.stageIndex];
      // A stage that is already complete is skipped by recursing to the next index.
      if (this.currentStage.IsComplete)
      {
        this.TryContinue();
      }
      else
        this.currentStage.StageBegin();
    }
    else
    {
      this.currentStage = null;
      this.Complete();
    }
  }

  /// <summary>
  /// Result of OnStageChangedLast: finish or go on, ask the hook again, or pause until the next
  /// TryContinue.
  /// </summary>
  protected enum StateRes
  {
    Continue,
    Repeat,
    Stop,
  }
}
