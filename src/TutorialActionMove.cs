/*
 * Walks target units to a point, either straight there or wandering inside an area, and can wait
 * until they stop. Each moved Unit is subscribed to OnStop and kept in waitList. StopChecker
 * removes a unit and completes the step when the list empties, and TryComplete covers the case
 * where nothing is left to wait for. Reactor entities are told when the move begins and ends.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Tutorial;
using JetBrains.Annotations;
using UnityEngine;

public class TutorialActionMove : TutorialAction
{
    public const string Name = "Visual/MoveUnit";
    [VectorPositioner] public Vector3 Target;
    [Tooltip("Размер зоны в точке назначения, в пределах которой Юнит будет перемещаться. Если оставить ноль - будет стоять на месте.")] public Vector2 AreaSize = Vector3.zero;
    [Tooltip("Ждать ли пока Юнит дойдет до точки.")] public bool WaitForComplete = true;
    [Tooltip("Перемещать лишь первую найденную цель")] public bool FirstTargetOnly = true;

    #region Tutorial

    private List<Unit> waitList = new List<Unit>();

    protected override void Begin()
    {
        waitList.Clear();
        foreach (Mimenia.SDK.Entities.EntityBase target in Owner.Targets)
        {
            TutorialActionMoveReactor reactor = target as TutorialActionMoveReactor;
            if (reactor != null)
            {
                // Called for each entity target reached, before checking whether it has a Unit.
                reactor.TutorialMoveBegin();
            }
            if (Move(target.ViewGameObject) && FirstTargetOnly)
            {
                TryComplete();
                return;
            }
        }
        foreach (GameObject target in Owner.UITargets)
        {
            if (Move(target) && FirstTargetOnly)
            {
                TryComplete();
                return;
            }
        }

        // With two units started and waiting, this does not complete, and the last StopChecker
        // call finishes the step instead.
        TryComplete();
    }

    private void TryComplete()
    {
        if (!WaitForComplete || waitList.Count == 0)
        {
            Complete();
        }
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
        bool canMove = true;
        // An area move reports no failure, so canMove stays true.
        if (AreaSize != Vector2.zero)
        {
            child.MoveAroundGlobal(Target, AreaSize);
        }
        else
        {
            canMove = child.Move(Target);
        }

        if (!canMove)
        {
            // A unit that cannot move is dropped from the wait list without completing, and
            // TryComplete in Begin then finishes the step.
            StopChecker(child, false);
        }

        // Returns true whenever a Unit was found, even one that could not move, so FirstTargetOnly
        // stops on it.
        return true;
    }

    private void StopChecker([NotNull] Unit _caller, bool _callComplete)
    {
        _caller.OnStop -= StopChecker;
        waitList.Remove(_caller);
        EntityView view = _caller.GetComponent<EntityView>();
        if(view != null)
        {
            TutorialActionMoveReactor reactor = view.Entity as TutorialActionMoveReactor;
            if (reactor != null)
            {
                reactor.TutorialMoveEnd();
            }
        }
        if (waitList.Count == 0)
        {
            if (_callComplete)
            {
                Complete();
            }
        }
    }

    /// <summary>
    /// Matches the OnStop signature and lets the last stop complete the step.
    /// </summary>
    private void StopChecker([NotNull] Unit _caller)
    {
        StopChecker(_caller, true);
    }
    #endregion
}
