/*
 * Sends target units along a Bezier path and, with WaitForComplete set, finishes the step once
 * every moved unit has stopped. Each Unit found is subscribed to OnStop and tracked in waitList
 * until StopChecker removes it.
 */
using System.Collections.Generic;
using Mimenia.SDK.Tutorial;
using JetBrains.Annotations;
using UnityEngine;

public class TutorialActionMovePath : TutorialAction
{
    public const string Name = "Visual/MoveUnitPath";
    public BezierPath Path;
    [Tooltip("Ждать ли пока Юнит дойдет до точки.")] public bool WaitForComplete = true;
    [Tooltip("Перемещать лишь первую найденную цель")] public bool FirstTargetOnly = true;

    #region Tutorial

    private List<Unit> waitList = new List<Unit>();

    protected override void Begin()
    {
        // A missing path is logged, and the step completes without moving anything.
        if (Path == null)
        {
            Debug.LogError("Path not specified!");
            Complete();
            return;
        }
        waitList.Clear();
        foreach (Mimenia.SDK.Entities.EntityBase target in Owner.Targets)
        {
            if (target != null && Move(target.ViewGameObject) && FirstTargetOnly)
            {
                // When waiting, completion is left to StopChecker once this unit stops.
                if(!WaitForComplete)
                    Complete();

                return;
            }
        }
        foreach (GameObject target in Owner.UITargets)
        {
            if (Move(target) && FirstTargetOnly)
            {
                if (!WaitForComplete)
                    Complete();
                return;
            }
        }

        // If no target had a Unit, nothing is left to wait for, so the step completes here.
        if (!WaitForComplete || waitList.Count == 0)
            Complete();
    }

    private bool Move(GameObject _object)
    {
        if (_object == null)
            return false;
        Unit child = _object.GetComponentInChildren<Unit>();
        if (child == null)
            return false;
        child.OnStop += StopChecker;
        waitList.Add(child);
        // The result of Move is not read, and the unit is tracked as moving.
        child.Move(Path);
        return true;
    }

    private void StopChecker([NotNull] Unit _caller)
    {
        _caller.OnStop -= StopChecker;
        waitList.Remove(_caller);
        // The step completes when the last tracked unit stops.
        if (waitList.Count == 0)
        {
            Complete();
        }
    }
    #endregion
}
