namespace Mimenia.SDK.Quests
{
    /// <summary>
    /// Links tasks to the game state. Tasks that ask to hold items read their progress live from
    /// the player's stock, so they need no saved progress; other task types keep their own.
    /// </summary>
    public static class QuestConnections
    {
        public static bool NeedSaveProgress(QuestTaskType _type)
        {
            return _type != QuestTaskType.Items_Get;
        }

        /// <summary>
        /// The live progress of a task that saves none: the current player's count of the item,
        /// 0 without a player.
        /// </summary>
        public static int GetTaskProgress(QuestTask _task)
        {
            if (_task == null || Player.Current == null || Player.Current.Items == null)
                return 0;
            switch (_task.type)
            {
                case QuestTaskType.Items_Get:
                    return Player.Current.Items.ItemCount(_task.itemID);
            }
            return 0;
        }

        /// <summary>
        /// A quest became active. Live progress needs nothing to start.
        /// </summary>
        public static void SetActive(QuestInfo _quest)
        {
        }

        /// <summary>
        /// A quest is done. Live progress needs nothing to stop.
        /// </summary>
        public static void SetDone(QuestInfo _quest)
        {
        }
    }
}
