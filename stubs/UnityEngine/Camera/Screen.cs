// Stand-in for UnityEngine.Screen (Unity engine): the simulated screen, 1280 x 720 pixels.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
        public static bool fullScreen;
    }
}
