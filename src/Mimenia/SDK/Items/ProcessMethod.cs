namespace Mimenia.SDK.Items
{
    /// <summary>
    /// How an item change treats storage capacity: Reject refuses what does not fit, Truncate adds
    /// what fits, NoCheck ignores capacity. The others name where the change comes from; the
    /// inventory treats them like Reject.
    /// </summary>
    public enum ProcessMethod
    {
        Reject,
        Truncate,
        NoCheck,
        Direct,
        Forece,
        DROP,
        OnlyInfiniteInventory,
        AddBank,
        Immediate,
        Create,
        SERVER,
    }
}
