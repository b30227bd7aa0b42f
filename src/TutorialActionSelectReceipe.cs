/*
 * Replaces the UI targets with the recipe object for Data, and leaves them empty when none is
 * found.
 */
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionSelectReceipe : TutorialAction
{
    public const string Name = "Targets/UISelectReceipe";
    public const string Description = "Указывает рецепт интерфейса в качетсве цели. Окно производства уже должно быть открыто на этот момент";
    public ItemData Data;

    #region Tutorial

    protected override void Begin()
    {
        Owner.UITargets.Clear();

        GameObject obj = UIFeedBase.GetItemObject(Data, false);
        
        if (obj == null)
        {
            Debug.LogWarning("No recepie for item " + Data + " found! Abort!");
        }
        else
        {
            Owner.UITargets.Add(obj);
        }

        // The camera is refreshed even when no recipe was found, and the step completes either
        // way.
        GameCamera.UpdateRestrictions();

        Complete();
    }
    #endregion
}
