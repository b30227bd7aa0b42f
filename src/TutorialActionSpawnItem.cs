/*
 * Drops a configured item on the map at a set position and completes at once. The editor name
 * shows the item's name and count when both are set.
 */
using Mimenia.SDK.Items;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionSpawnItem : TutorialAction
{
    public const  string   Name = "Misc/SpawnItem";
    public        Item     Item;

    [VectorPositioner]
    public        Vector3  Position;

    protected override string Autoname()
    {
        // Guards against a missing item or item data, so the name falls back to the base name.
        return base.Autoname() + (Item != null && Item.Data != null ? " " + Item.Data.name + " x " + Item.Count : string.Empty);
    }

    protected override void Begin()
    {
        ItemObject.Create(Item, Position);
        Complete();
    }
}
