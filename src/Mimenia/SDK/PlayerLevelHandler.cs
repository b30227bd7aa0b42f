namespace Mimenia.SDK
{
    /// <summary>
    /// The player's level went up.
    /// </summary>
    public delegate void PlayerLevelHandler();
}
