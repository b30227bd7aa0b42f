namespace Mimenia.SDK.Items
{
    /// <summary>
    /// The kind of an item; a storage takes the categories whose bit (1 &lt;&lt; category) is set in
    /// its CategoryMask.
    /// </summary>
    public enum ItemCategory
    {
        Currency,
        Resource,
    }
}
