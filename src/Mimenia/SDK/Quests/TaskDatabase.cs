using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Quests
{
    /// <summary>
    /// The task generators (TaskData), and per task type the formulas TaskData.Generate sizes the
    /// asked items and the rewards with.
    /// </summary>
    public class TaskDatabase : Database
    {
        public static TaskDatabase instance { get; private set; }

        public List<CategorySettings> Settings = new List<CategorySettings>();

        /// <summary>
        /// The generators, as TaskData.
        /// </summary>
        public new List<TaskData> entries
        {
            get { return base.entries.ConvertAll(t => t as TaskData); }
        }

        public new TaskData this[int _id]
        {
            get { return base[_id] as TaskData; }
        }

        public override string GetCategory(byte _index)
        {
            return ((QuestType) _index).ToString();
        }

        private void Awake()
        {
            instance = this;
        }

        private void OnDestroy()
        {
            if (instance == this)
                instance = null;
        }

        /// <summary>
        /// Formulas for the tasks of one type. Task* size what is asked (total price, size, number
        /// of positions, the weight of an item, the count of an item, the price of an item), and
        /// Reward* likewise the item rewards, which are given at the ItemDropProbability chance.
        /// </summary>
        [Serializable]
        public class CategorySettings
        {
            public QuestType Category;

            public Expression TaskPrice = new Expression(string.Empty);
            public Expression TaskSize = new Expression(string.Empty);
            public Expression TaskPositionsMax = new Expression(string.Empty);
            public Expression TaskWeightFormula = new Expression(string.Empty);
            public Expression TaskItemCount = new Expression(string.Empty);
            public Expression TaskPositionPrice = new Expression(string.Empty);

            public Expression RewardSize = new Expression(string.Empty);
            public Expression RewardPositionsMax = new Expression(string.Empty);
            public Expression RewardWeightFormula = new Expression(string.Empty);
            public Expression RewardItemCount = new Expression(string.Empty);
            public Expression RewardPositionPrice = new Expression(string.Empty);

            public Expression ItemDropProbability = new Expression(string.Empty);

            /// <summary>
            /// The currencies every task pays, each summed over the asked items with its formula.
            /// </summary>
            public List<CurrencyReward> CurrencyRewards = new List<CurrencyReward>();
        }

        [Serializable]
        public class CurrencyReward
        {
            [Id(typeof(ItemDatabase))]
            public int Type;
            public Expression PriceFormula = new Expression(string.Empty);
            public QuestRewardVisibility Visibility;
        }
    }
}
