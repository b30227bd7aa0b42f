/*
 * Tops up the player's premade quests of QuestType to RequiredQuests. Each new quest asks for one
 * unit of a random resource the player holds. For the main Tasks manager, the new quests are
 * registered and handed to citizens, and citizens that already hold a non-premade quest come
 * first.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionGiveQuest : TutorialAction
{
    public const string Name = "Misc/GiveQuests";
    [TypeSerialisedFilter(typeof (TaskManagerBasic), false)] public TypeSerialized QuestType;
    [Tooltip("Требуемкое количество квестов данного типа")] public int RequiredQuests = 1;

    #region Tutorial

    protected override void Begin()
    {
        TaskManagerBasic manager = (TaskManagerBasic) Player.Current.GetComponent(QuestType);
        // With no manager of that type on the player, there is nothing to do.
        if (manager == null)
        {
            Complete();
            return;
        }
        List<Item> items = new List<Item>(Player.Current.Items.GetItemTypesByCategory(ItemCategory.Resource));
        List<QuestInfo> toAdd = new List<QuestInfo>(RequiredQuests);

        int premadedQuests = 0;
        foreach (QuestInfo activeQuest in manager.ActiveQuests)
        {
            if (activeQuest.complex == QuestComplexity.Premade) premadedQuests += 1;
        }
        // Counting starts from the active premade quests. With RequiredQuests 3 and one premade
        // quest active, two quests are built.
        for (; premadedQuests < RequiredQuests; premadedQuests++)
        {
            Item itemCount = items.GetRandom();
            if (itemCount == null) break;
            // The count limits how often one resource is chosen. At zero the resource leaves the
            // pool, and an empty pool ends the loop.
            if (--itemCount.Count <= 0) items.Remove(itemCount);

            toAdd.Add(new QuestInfo
            {
                type = manager.GetQuestType(),
                tasks = new List<QuestTask>
                {
                    new QuestTask
                    {
                        itemCount = 1,
                        itemID = itemCount.id,
                        progress = 0,
                        type = QuestTaskType.Items_Get
                    }
                }
            });
        }

        if (toAdd.Count > 0 && QuestType == typeof (Mimenia.SDK.Quests.Tasks)) //Выдаем только основные квесты
        {
            List<EntityCitizen> citizens = Player.Current.Entities.GetEntities<EntityCitizen>();
            for (int i = citizens.Count - 1; i >= 0; i--)
            {
                // Citizens that hold premade quests are taken out of the candidates.
                if (citizens[i].Quest != null && citizens[i].Quest.complex == QuestComplexity.Premade) citizens.RemoveAt(i);
            }

            // Citizens with a quest sort ahead of those without, and order within each group is
            // not guaranteed.
            citizens.Sort((_l, _r) =>
            {
                if (_l.Quest == null && _r.Quest == null) return 0; // Both are null, we don't need to swap them
                if (_l.Quest != null && _r.Quest != null) return 0; // Both are not null, same thing - don't swap

                if (_l.Quest != null)
                    return -1;
                if (_r.Quest != null)
                    return 1;

                return 0;
            });

            // Each citizen takes the next quest until citizens run out or First() yields null.
            // Quests left over are not added to the manager.
            foreach (EntityCitizen citizen in citizens)
            {
                QuestInfo newQuest = toAdd.First();
                if (newQuest == null) break;
                toAdd.RemoveAt(0);
                manager.AddQuest(newQuest);
                citizen.GiveQuest(newQuest);
            }
        }
        Complete();
    }

    #endregion
}
