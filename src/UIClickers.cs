/*
 * Fills a produce window's recipe slots with drag items, one slot per recipe in order, and
 * switches the layout axis when there are more than two recipes.
 */
using Mimenia.SDK;
using Mimenia.SDK.Quests;

public class UIClickers : UIProduceInterface
{
    protected override void InitReciept(System.Collections.Generic.List<Mimenia.SDK.ItemCraftData> _reciept)
    {
        getRecieptItems.Clear();
        SetAxis(_reciept.Count > 2);

        int p = -1;
        foreach (Mimenia.SDK.ItemCraftData b in _reciept)
        {
            var bpi = RecieptItems.getElement(p = p + 1).GetComponent<DragItemPrefab>();
            // A non-null sawing icon for the target replaces the item icon in either branch.
            UnityEngine.Sprite sawngIcon = GetSawingIcon(target);
            // A lone recipe with components shows its first component with the required count and
            // the player's stock, flagged true; every other case shows the result item and the
            // player's stock, flagged false.
            if(b.Components.Count > 0 && _reciept.Count == 1)
            {
                UnityEngine.Sprite icon = b.Components.Count > 0 ? b.Components[0].Data.icon : b.Item.Data.icon;
                int id = b.Components.Count > 0 ? b.Components[0].id : b.Item.id;
                bpi.Init(sawngIcon ?? icon, target.EntityData.Category, (int)b.Components[0].Count, (Player.Current.Items.ItemCount(id)), id, true);
            }
            else
            {
                UnityEngine.Sprite icon = b.Item.Data.icon;
                int id = b.Item.id;
                bpi.Init(sawngIcon ?? icon, target.EntityData.Category, (Player.Current.Items.ItemCount(id)), id, false);
            }
        }
    }
}
