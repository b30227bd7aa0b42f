using System;
using System.Collections;
using Mimenia.SDK.Quests;
using UnityEngine;

/// <summary>
/// A place tourists come to for tasks (a trade zone). A tourist claims one free target, takes its
/// task, walks there and, once the task is done, plays the target's reaction.
/// </summary>
public interface ITouristTarget {
    /// <summary>
    /// The target's task changed; the tourist holding it takes the new one.
    /// </summary>
    event Action OnTaskChanged;

    bool CanGetTask();
    /// <summary>
    /// A new task, for the preferred item when the target can offer one.
    /// </summary>
    QuestInfo GetTask(ItemData _preferedItem = null);
    /// <summary>
    /// Where a tourist stands to deal (in the parent's space of entity views).
    /// </summary>
    Vector3 GetTargetPosition();
    /// <summary>
    /// A world point near the target, for wandering.
    /// </summary>
    Vector3 GetTargetNearPosition();
    IEnumerator TaskComplete(EntityTourist _tourist);
}
