// Stand-in for UnityEngine.Input (Unity engine): the mouse, driven by the host through the host-only SetMouse
// (not Unity's). GetMouseButtonDown is true in the first frame (Time.frameCountValue) after the press was set,
// GetMouseButtonUp in the first frame after the release (frames as counted by Time); only button 0 exists.
// No touches, no keys.
namespace UnityEngine
{
    public static class Input
    {
        private static bool held;
        private static int downFrame = -1;
        private static int upFrame = -1;

        public static Vector3 mousePosition { get; private set; }

        /// <summary>Host-only: moves the mouse to screenPosition (pixels) and presses or releases button 0.</summary>
        public static void SetMouse(Vector3 screenPosition, bool pressed)
        {
            mousePosition = screenPosition;
            if (pressed && !held)
                downFrame = Time.frameCountValue + 1;
            else if (!pressed && held)
                upFrame = Time.frameCountValue + 1;
            held = pressed;
        }

        /// <summary>Host-only: no button held, no press or release pending (for an engine restart).</summary>
        internal static void Reset()
        {
            held = false;
            downFrame = upFrame = -1;
            mousePosition = Vector3.zero;
        }

        public static bool GetMouseButton(int button)
        {
            return button == 0 && held;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && Time.frameCountValue == downFrame;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && Time.frameCountValue == upFrame;
        }
    }
}
