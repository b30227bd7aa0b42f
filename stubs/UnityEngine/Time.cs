// Stand-in for UnityEngine.Time (Unity engine): simulated time; each Engine.Frame() advances it by a fixed step.
namespace UnityEngine {
    public static class Time {
        internal static int frameCountValue;
        internal static double realtime, levelLoadTime, scaled;
        static float scale = 1f;

        public static float time => (float)scaled;

        public static float deltaTime { get; internal set; }

        /// <summary>
        /// Unlike Unity, which reports wall-clock seconds, this counts only the unscaled steps
        /// passed to Advance since Reset.
        /// </summary>
        public static float realtimeSinceStartup => (float)realtime;

        public static float timeScale {
            get { return scale; }
            set { scale = value < 0 ? 0 : value; }
        }

        public static float timeSinceLevelLoad => (float)(scaled - levelLoadTime);

        internal static void Reset() {
            frameCountValue = 0;
            realtime = 0;
            levelLoadTime = 0;
            scale = 1f;
            scaled = 0;
            deltaTime = 0;
        }

        internal static void Advance(float step) {
            frameCountValue++;
            deltaTime = step * scale;
            scaled += (double)step * scale;
            realtime += step;
        }
    }
}
