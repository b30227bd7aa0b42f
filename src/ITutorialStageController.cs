using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

/// <summary>
/// A tutorial node that runs child stages: the root of a tutorial or quest stage, or a branch
/// inside one. Its stages share its target lists and conditions, and report to it when they change
/// state.
/// </summary>
public interface ITutorialStageController
{
    event Action<ITutorialStageController> OnStartEvent;

    event Action<ITutorialStageController> OnStopEvent;

    /// <summary>
    /// Map entities the stages act on.
    /// </summary>
    List<EntityBase> Targets { get; }

    /// <summary>
    /// Interface and scene objects the stages act on.
    /// </summary>
    List<GameObject> UITargets { get; }

    List<Func<bool>> Conditions { get; }

    /// <summary>
    /// A weak tutorial does not count as a cutscene, so quests may start while it runs.
    /// </summary>
    bool IsWeak { get; set; }

    /// <summary>
    /// Jumps to the given stage, ending the current one.
    /// </summary>
    void StateChange(TutorialStage _stage);

    /// <summary>
    /// Called by a stage that completed: goes on with the next one.
    /// </summary>
    void TryContinue();

    void RefreshLinks();

    List<ITutorialStage> GetStages();

    Transform GetNode();
}
