/*
 * Window for clearing garbage entities by dragging the required item onto them. Opening is gated
 * by player level and optionally by a quest being played or complete. SetTargets lists the entity
 * the window was opened on plus every other entity of its category, SetUIInfo records the required
 * item id and builds a one-entry recipe, and DragHandle matches each drop against those targets
 * through CheckGarbage. When Collect fails, Payment charges one unit of the required item before
 * the forced collect.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

public class UIGarbageInterface : UIFeedBase
{
    public int LevelRequired = 1;
    public bool IsQuestRequired;
    public QuestData QuestRequired;
    public StringLocale OnBlockedMessage;
    bool isFirst;
    int itemId;

    protected override bool TryOpen()
    {
        if (Player.Current.level >= LevelRequired)
        {
            if (!IsQuestRequired || Player.Current.Quests.IsPlayingOrComplete(QuestRequired))
            {
                return true;
            }
        }

        // Blocked path: the localized message tag is formatted with the required level.
        SoaringText.instance.Init(Language.Get(OnBlockedMessage.Tag, LevelRequired.ToString()));
        return false;
    }

    protected override bool DragHandle(GameObject _mouseObject, int _reciepeId)
    {
       EntityGarbage garbage = CheckGarbage(_mouseObject);
        // Until the first successful drop, only the entity the window was opened on is accepted.
        if(isFirst && garbage != null && target != garbage) return false;

        if (garbage != null)
        {
            isFirst = false;
            HidePanelAndItems();
            // Collect returning false triggers a payment for one required item; marking it
            // collected and Collect(true) run in the success callback, and the window closes right
            // away.
            if (!garbage.Collect())
            {
                List<Item> needs = new List<Item>();
                needs.Add(new Item(garbage.ItemRequired, 1));
                Payment.Pay(needs, StatisticTag.Sawmill, () =>
                {
                    AddInCollectedItem(garbage);
                    garbage.Collect(true);
                }, null, garbage.ViewGameObject);
                Close();
                return true;
            }
            else
            {
                // A direct collect leaves the window open, and DragHandle then returns false.
                AddInCollectedItem(garbage);
            }
        }
        return false;

    }

    protected override void InitReciept(List<ItemCraftData> _reciept)
    {
        int p = -1;
        foreach (ItemCraftData b in _reciept)
        {
            var bpi = RecieptItems.getElement(p = p + 1).GetComponent<ReceipeItem>();
            Sprite sawngIcon = GetSawingIcon(target);
            Sprite icon = b.Components.Count > 0 ? b.Components[0].Data.icon : b.Item.Data.icon;
            int id = b.Components.Count > 0 ? b.Components[0].id : b.Item.id;
            bpi.ActiveBG(true);
            bpi.Init(sawngIcon ?? icon, target, null, true, id);
        }
    }


    private EntityGarbage CheckGarbage(GameObject _object)
    {
        foreach (EntityBase b in targets)
        {
            EntityGarbage e = (EntityGarbage)b;
            // Only uncollected entities with a view object, and whose required item equals the id
            // recorded in SetUIInfo, can match.
            if (!IsInCollectedItem(b) && b.ViewObject != null && b.ViewGameObject == _object && itemId == (e.ItemRequired.id))
            {
                return e;
            }
        }

        return null;
    }

    protected override void SetTargets(EntityBase _entity)
    {
        List<EntityBase> ents = Player.Current.Entities.GetEntities(_entity.EntityData.Category);
        targets = new EntityBase[ents.Count];
        ents.Remove(_entity);
        // Example: category entities A, B, C opened from B give targets B, A, C.
        targets[0] = _entity;
        for (int i = 0; i < ents.Count; i++)
        {
            targets[i + 1] = ents[i];
        }
        isFirst = true;

    }

    protected override void SetUIInfo(ref FeedUIResult _info)
    {
        EntityGarbage eg = (EntityGarbage)target;
        itemId = eg.ItemRequired.id;
        _info.Receipes = new List<ItemCraftData>() { new ItemCraftData(eg.ItemRequired) };
        ShowPanel();
    }
}
