// Stand-in for UnityEngine.Renderer (Unity engine): the base of the drawing components, here a plain
// state holder (enabled, sorting, material); nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
        public string sortingLayerName = "Default";

        [SerializeField] private Material m_Material;   // the shared material (an asset) until instanced
        private bool instanced;

        /// <summary>This renderer's own material: the shared one is copied on first access, as Unity does.</summary>
        public Material material
        {
            get
            {
                if (!instanced && m_Material != null)
                {
                    m_Material = new Material(m_Material);
                    instanced = true;
                }
                return m_Material;
            }
            set { m_Material = value; instanced = false; }
        }
    }
}
