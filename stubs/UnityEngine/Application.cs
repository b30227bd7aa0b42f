// Stand-in for UnityEngine.Application (Unity engine): always playing, on Linux; the data folder is env GAME_DATA_DIR
// (default ~/.local/share/game), made if missing. Opening a URL only logs it.
using System;
using System.IO;

namespace UnityEngine {
    public enum RuntimePlatform { OSXPlayer = 1, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public static class Application {
        public static bool isPlaying => true;

        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        public static string persistentDataPath {
            get {
                var dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "game");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
    }
}
