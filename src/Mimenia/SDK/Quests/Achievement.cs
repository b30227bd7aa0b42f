using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

namespace Mimenia.SDK.Quests
{
    /// <summary>
    /// An achievement: a counter of one kind of game event (actionType) with levels of rising
    /// goals. Progress adds up over all levels; once it reaches the goal of the current level that
    /// level is done, and taking its reward moves to the next one. After the reward of the last
    /// level the achievement is finished (RewardDone). AchievementManager feeds the counter and
    /// saves progress, level and RewardDone.
    /// </summary>
    [Serializable]
    public class Achievement
    {
        /// <summary>
        /// The text tag of the title; "_info" appended gives the description.
        /// </summary>
        public string name;
        public AchievementType actionType;
        public List<AchievementLevel> levels = new List<AchievementLevel>();

        [Tooltip("Предметы, которые учитываются (Collect, CollectFrom) или которыми платят (BuyEntity)")]
        [Id(typeof(ItemDatabase))]
        public List<int> itemIds = new List<int>();
        [Tooltip("Сущности, которые учитываются; пустой список - любые")]
        [Id(typeof(EntityDatabase))]
        public List<int> entitiesIds = new List<int>();
        [Tooltip("Категории сущностей, которые учитываются")]
        public List<EntityCategory> Category = new List<EntityCategory>();
        [Tooltip("Тип заданий, которые учитываются (Fulfill)")]
        public QuestType questTypeNeeded;

        [NonSerialized]
        public int progress;
        /// <summary>
        /// The index of the current level, which is also the number of levels rewarded.
        /// </summary>
        [NonSerialized]
        public int level;
        [NonSerialized]
        public bool RewardDone;

        public event Action<Achievement> OnGotReward;

        /// <summary>
        /// The goal of the current level (of the last one once all are rewarded); 0 without
        /// levels.
        /// </summary>
        public int maxProgress
        {
            get
            {
                if (levels == null || levels.Count == 0)
                    return 0;
                return levels[Mathf.Clamp(level, 0, levels.Count - 1)].goal;
            }
        }

        /// <summary>
        /// The current level's goal is reached.
        /// </summary>
        public bool done
        {
            get { return levels != null && levels.Count > 0 && progress >= maxProgress; }
        }

        /// <summary>
        /// Adds to the progress. True when this brings the current level to its goal; a finished
        /// achievement counts nothing more.
        /// </summary>
        public bool SubmitProgress(int _count)
        {
            if (RewardDone || _count <= 0)
                return false;
            bool wasDone = done;
            progress += _count;
            return done && !wasDone;
        }

        /// <summary>
        /// Gives the current player the reward of the done level and moves to the next level.
        /// False while the level is not done or the achievement is finished.
        /// </summary>
        public bool GetReward()
        {
            if (RewardDone || !done)
                return false;
            Item[] reward = levels[level].reward;
            if (reward != null && reward.Length > 0)
                Player.Current.Items.AddItems(reward, null, StatisticTag.TaskReward, ProcessMethod.NoCheck, DisplayType.Normal);
            level++;
            if (level >= levels.Count)
            {
                level = levels.Count;
                RewardDone = true;
            }
            OnGotReward.Execute(this);
            return true;
        }

        /// <summary>
        /// Order of the achievement window: rewards waiting to be taken first, then those in
        /// progress (the nearest to their goal first), finished ones last.
        /// </summary>
        public static int compare(Achievement _l, Achievement _r)
        {
            int result = Rank(_l).CompareTo(Rank(_r));
            if (result != 0)
                return result;
            return Share(_r).CompareTo(Share(_l));
        }

        private static int Rank(Achievement _achievement)
        {
            if (_achievement.RewardDone)
                return 2;
            return _achievement.done ? 0 : 1;
        }

        private static float Share(Achievement _achievement)
        {
            int goal = _achievement.maxProgress;
            return goal <= 0 ? 1f : Mathf.Clamp01((float) _achievement.progress / goal);
        }
    }
}
