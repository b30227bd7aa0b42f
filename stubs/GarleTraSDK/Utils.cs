// Stand-in for GarleTraSDK's Utils (a publisher's channel SDK): its logger, which writes to the engine's log.
namespace GarleTraSDK.Channel {
    public static class Utils {
        public static void Log(string message) {
            UnityEngine.Debug.Log(message);
        }
    }
}
