namespace Mimenia.SDK.Entities
{
    /// <summary>
    /// What an entity is doing; saved as its byte value.
    /// </summary>
    public enum EntityState : byte
    {
        NONE,
        IDLE,
        PRODUCE,
        STATIC,
        MOVE,
        ATTACK,
        UPGRADE,
        Waiting,
        Searching,
        ComponentProductionProgress,
    }
}
