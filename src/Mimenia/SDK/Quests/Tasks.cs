/*
 * Quest manager for citizen quests that reports type Citizen and picks the citizen entity a quest
 * belongs to, or the one it should go to. QuestWaitTime is an expression in the player level L; at
 * L = 10 it gives 60 + 10 * 5 = 110.
 */
using UnityEngine;

using Mimenia.SDK.Entities;

namespace Mimenia.SDK.Quests
{
    public sealed class Tasks : TaskManagerBasic
    {
        public const string NameShort = "cq";
        public const string NameFull = "Tasks";

        [Tooltip("Время ожидания между генерацией квестов для мобов")]
        [ExpressionArgument("L", 1d, "Уровень игрока.")]
        public Expression QuestWaitTime = new Expression("60 + L * 5");

        public override string GetNameShort() { return NameShort; }
        public override string GetNameFull() { return NameFull; }
        public override QuestType GetQuestType() { return QuestType.Citizen; }

        public override EntityBase GetTarget(QuestInfo _quest = null)
        {
            var citizens = Player.Current.Entities.GetEntities<EntityCitizen>();

            if (_quest != null)
            {
                foreach (var citizen in citizens)
                {
                    if (citizen.Quest == _quest)
                    {
                        return citizen;
                    }
                }
            }

            // RemoveAll edits the fetched list in place, so the fallback below fetches a fresh
            // list and picks among all citizens when none is waiting.
            citizens.RemoveAll(t => !t.IsWaitingForQuest);
            if (citizens.Count > 0)
            {
                return citizens.GetRandom();
            }

            return Player.Current.Entities.GetEntities<EntityCitizen>().GetRandom();
        }
    }
}
