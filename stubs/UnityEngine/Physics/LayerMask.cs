// Stand-in for UnityEngine.LayerMask (Unity engine): a bit mask of layers, and the project's layer names
// (Unity's built-in layers plus the game's own: Clickable, Clicker, Area).
namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] layerNames =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Clickable", "Clicker", "Area",
        };

        private int m_Mask;

        public int value
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int mask) { return new LayerMask { m_Mask = mask }; }

        /// <summary>The layer's index, or -1 for a name no layer has.</summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            return System.Array.IndexOf(layerNames, layerName);
        }
    }
}
