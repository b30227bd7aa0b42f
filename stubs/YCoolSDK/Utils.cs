// Stand-in for YCoolSDK's Utils (a publisher's channel SDK, the same logger as GarleTraSDK's under another name):
// writes to the engine's log.
namespace YCoolSDK.Channel {
    public static class Utils {
        public static void Log(string message) {
            UnityEngine.Debug.Log(message);
        }
    }
}
