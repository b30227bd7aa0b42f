using System;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;
using UnityEngine;

/// <summary>
/// Gem prices of finishing a wait at once: one gem for every started five minutes left; the last
/// minute is free.
/// </summary>
public static class GamePricing
{
    private const long FreeSeconds = 60;
    private const float SecondsPerGem = 300f;

    /// <summary>
    /// Raised when the prices change, so shown prices are worked out again.
    /// </summary>
    public static event Action PriceCalculationModified;

    public static int SpeedUpPrice(long _seconds)
    {
        if (_seconds <= FreeSeconds)
            return 0;
        return Mathf.CeilToInt(_seconds / SecondsPerGem);
    }

    /// <summary>
    /// The price of finishing the job now; 0 for no job.
    /// </summary>
    public static int SpeedUpPrice(EntityJob _job, EntityCategory _category)
    {
        return _job == null ? 0 : SpeedUpPrice((long) _job.Timer);
    }

    /// <summary>
    /// The price of finishing the queue's current job now; 0 when nothing runs.
    /// </summary>
    public static int SpeedUpPrice(ComponentJobQueueData _queue)
    {
        if (_queue == null)
            return 0;
        return SpeedUpPrice(_queue.GetCurrentJob(), _queue.Entity.EntityDataActual.Category);
    }

    /// <summary>
    /// The price of ending a quest's wait now.
    /// </summary>
    public static int SpeedUpPrice(int _seconds, QuestType _type)
    {
        return SpeedUpPrice((long) _seconds);
    }
}
