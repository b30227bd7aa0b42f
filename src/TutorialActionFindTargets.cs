/*
 * Turns every producer of Item, filtered by Types, into a tutorial target. Objects with an
 * EntityView add their entity to Targets, and others go to UITargets as raw GameObjects.
 */
using System.Collections.Generic;
using Mimenia.SDK.Tutorial;

public class TutorialActionFindTargets : TutorialAction
{
    public const string Name = "Targets/FindForItem";
    public ItemData Item;
    public Extensions.ProducerType Types = Extensions.ProducerType.Everything;

    #region Type

    protected override void Begin()
    {
        List<Extensions.Producer> producers = Item.GetProducers(Types);

        foreach (Extensions.Producer producer in producers)
        {
            EntityView entityView = producer.Object.GetComponent<EntityView>();

            if (entityView == null)
                Owner.UITargets.Add(producer.Object);
            else
                Owner.Targets.Add(entityView.Entity);
        }

        // Targets were only appended, never cleared, and the camera is refreshed after they
        // change.
        GameCamera.UpdateRestrictions();
        Complete();
    }

    #endregion
}
