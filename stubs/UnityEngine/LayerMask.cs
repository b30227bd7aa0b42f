// Stand-in for UnityEngine.LayerMask (Unity engine): a bit mask of layers; NameToLayer knows Unity's built-in layers
// and the game's own (Clickable, Clicker, Area).
namespace UnityEngine {
    public struct LayerMask {
        static readonly string[] names = {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "Clickable", "Clicker", "Area",
        };

        int mask;

        public int value {
            get { return mask; }
            set { mask = value; }
        }

        public static implicit operator int(LayerMask m) => m.mask;

        public static implicit operator LayerMask(int m) => new LayerMask { mask = m };

        public static int NameToLayer(string layerName) => System.Array.IndexOf(names, layerName);
    }
}
