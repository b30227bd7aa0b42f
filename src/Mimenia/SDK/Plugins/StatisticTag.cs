/*
 * Labels where a change of items came from or went to, for the statistics. Members take numbers
 * from 0 in the order written, and JSONHelper writes enums as those numbers, so any such stored
 * number depends on this order. QUEST and Quest are separate members.
 */
namespace Mimenia.SDK.Plugins
{
    /// <summary>
    /// Where an item change comes from or goes to, for the statistics.
    /// </summary>
    public enum StatisticTag
    {
        SYSTEM,
        RESERVED,
        BUY,
        LEVELUP,
        AREA,
        SLOTBUY,
        SPEED_UP,
        SpeedUpJob,
        RECIPE,
        RECIPE_SPEEDUP,
        ITEMS_PRODUCED,
        ItemSale,
        DROP,
        DESTROY,
        QUEST,
        Quest,
        QuestSpend,
        COMPLETE,
        TUTORIAL,
        TaskReward,
        skipTaskByGem,
        BOARD_QUEST,
        BOARD_QUEST_SPEEDUP,
        NPCQuest,
        Dialog,
        ToolUse,
        MINE_USE_TOOL,
        ClickerUp,
        DropFromProducer,
        ComponentQueueDrop,
        ComponentQueueJob,
        ComponentExtendStorage,
        CraftJob,
        Sawmill,
        PetTaming,
        COMFORTZONE,
        HOME_LOCATION,
        TapJoy,
    }
}
