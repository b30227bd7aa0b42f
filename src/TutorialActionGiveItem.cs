/*
 * Adds or removes a fixed set of items on the current player, using the first live target as the
 * visual source for the change.
 */
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionGiveItem : TutorialAction
{
    public const string Name = "Player/Items";
    [Tooltip("Если истина - предметы добавятся игроку. Ложь - отнимутся")]
    public bool AddMode = true;
    public DisplayType Display;
    [Tooltip("Предметы. Игнорируются любые ограничения или нехватка")] public Item[] Items = new Item[1];

    #region Tutorial

    protected override void Begin()
    {
        // Source is the first entity target with a view object, else the first non-null UI target,
        // else null.
        GameObject source = null;
        foreach (Mimenia.SDK.Entities.EntityBase targ in Owner.Targets)
        {
            if (targ != null && targ.ViewObject != null)
            {
                source = targ.ViewGameObject;
                break;
            }
        }
        if (source == null)
        {
            foreach (GameObject targTemp in Owner.UITargets)
            {
                if (targTemp != null)
                {
                    source = targTemp;
                    break;
                }
            }
        }

        if (AddMode)
        {
            Player.Current.Items.AddItems(Items, source, StatisticTag.TUTORIAL, ProcessMethod.NoCheck, Display);
        }
        else
        {
            // Each removal is clamped to what the player owns: asking for 5 with 3 held removes 3.
            Item[] removeItems = new Item[Items.Length];
            for (int appItemId = removeItems.Length - 1; appItemId >= 0; appItemId--)
            {
                removeItems[appItemId] = new Item(Items[appItemId].id,
                    Mathf.Min((int) Items[appItemId].Count, Player.Current.Items.ItemCount(Items[appItemId].id)));
            }

            Player.Current.Items.RemoveItems(removeItems, source, StatisticTag.TUTORIAL);
        }

        // Completes immediately, without waiting on any item display.
        Complete();
    }
    #endregion
}
