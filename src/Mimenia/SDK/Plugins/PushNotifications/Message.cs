namespace Mimenia.SDK.Plugins.PushNotifications {
    /// <summary>
    /// A local notification: its id (a later message with the same id replaces it), the seconds
    /// from now at which it shows, and the language key of its text.
    /// </summary>
    public class Message {
        public string Id;
        public int Seconds;
        public string TextKey;

        public Message(string _id, int _seconds, string _textKey) {
            Id = _id;
            Seconds = _seconds;
            TextKey = _textKey;
        }
    }
}
