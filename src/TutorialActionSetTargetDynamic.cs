/*
 * Sets the stage targets from DynamicTarget objects found by name, and keeps them current. Begin
 * clears the old targets and hooks the enable and disable events of DynamicTarget. Each check
 * rebuilds the lists: found objects with an EntityView become entity targets, and the rest become
 * UI targets. An arrow can be drawn over the first one. If WaitToAppear is set and nothing is
 * found yet, completion waits until a matching target is enabled. With AutoUpdate set, the
 * handlers stay attached after End until the stage stops.
 */
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionSetTargetDynamic : TutorialAction
{
    public const   string     Name = "Targets/SetTargetDynamic";
    public         StringHashed     TargetName = "testTarget";
    public         bool             WaitToAppear = true;
    public         bool             ApplyArrow;
    [ConditionVisible("ApplyArrow", "true")] public Vector3      Side = Vector3.zero;
    [ConditionVisible("ApplyArrow", "true")] public float      ArrowRotation;
    public         bool             AutoUpdate;
    /// <summary>
    /// Result of the last search; ReCheckTargets uses it to ignore disables of objects that are not
    /// targets.
    /// </summary>
    private        List<DynamicTarget>  found;

    protected override void Begin()
    {
        // Drops a stop handler left by an earlier run before anything else is set up.
        Root.OnStopEvent -= TrueEnd;
        Owner.Targets.Clear();
        Owner.UITargets.Clear();
        GameCamera.UpdateRestrictions();

        // Removing the handlers before adding them keeps this instance from being subscribed twice
        // when Begin runs again.
        DynamicTarget.OnEnabled -= CheckTargets;
        DynamicTarget.OnDisabled -= ReCheckTargets;
        DynamicTarget.OnEnabled += CheckTargets;
        DynamicTarget.OnDisabled += ReCheckTargets;

        // The conditions short-circuit, so no search happens when the name is empty. When
        // WaitToAppear is off, the action completes even if nothing was found, and the target
        // lists stay empty.
        if (TargetName.Value == string.Empty || CheckTargets() || !WaitToAppear)
        {
            Complete();
        }
    }

    protected override void End()
    {
        // Keeps the event handlers alive past End so targets keep refreshing, and defers unhooking
        // to the stage stop.
        if (AutoUpdate)
        {
            Root.OnStopEvent += TrueEnd;
            return;
        }

        DynamicTarget.OnEnabled -= CheckTargets;
        DynamicTarget.OnDisabled -= ReCheckTargets;
    }

    private void TrueEnd(ITutorialStageController _tutorialStageController)
    {
        _tutorialStageController.OnStopEvent -= TrueEnd;

        DynamicTarget.OnEnabled -= CheckTargets;
        DynamicTarget.OnDisabled -= ReCheckTargets;
        FloatingGUI.Hide(_tutorialStageController);
    }

    private void CheckTargets(DynamicTarget _dynamicTarget)
    {
        CheckTargets();
    }

    private void ReCheckTargets(DynamicTarget _dynamicTarget)
    {
        if (found != null && found.Contains(_dynamicTarget))
        {
            CheckTargets();
        }
    }

    private bool CheckTargets()
    {
        found = DynamicTarget.Find(TargetName);
        // The previous arrow is hidden before each search. If nothing is found, no arrow is
        // redrawn, but the earlier target lists are kept.
        FloatingGUI.Hide(Root);
        if (found.Count > 0)
        {
            if (ApplyArrow)
            {
                var first = found.First();
                FloatingGUI.ArrowShow(Root, first.transform, Side, ArrowRotation);
            }
            Owner.Targets.Clear();
            Owner.UITargets.Clear();
            foreach (var dynamicTarget in found)
            {
                var entityView = dynamicTarget.GetComponent<EntityView>();
                if (entityView != null)
                    Owner.Targets.Add(entityView.Entity);
                else
                    Owner.UITargets.Add(dynamicTarget.gameObject);
            }
            GameCamera.UpdateRestrictions();
            Complete();
            return true;
        }
        return false;
    }
}
