namespace Mimenia.SDK.Plugins.PushNotifications {
    /// <summary>
    /// Something that wants the player told when its timer is up while the game is closed.
    /// </summary>
    public interface ISender {
        /// <summary>
        /// The notification to schedule now, or null for none.
        /// </summary>
        Message PushMessage();
    }
}
