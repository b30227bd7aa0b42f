/*
 * Tutorial step that forces the vehicle of the first EntityBoard among its targets to appear and
 * then completes, with or without a board.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class TutorialActionBoardVehicleSummon : TutorialAction
{
    public const string Name = "Behaviour/EntityBoard_SummonVehicle";

    protected override void Begin()
    {
        if (Owner.Targets.Find(t => t is EntityBoard) is EntityBoard board) board.ForceSummon();
        Complete();
    }
}
