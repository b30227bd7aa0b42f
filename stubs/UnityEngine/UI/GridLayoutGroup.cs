// Stand-in for UnityEngine.UI.GridLayoutGroup (Unity UI): grid layout settings; no layout is computed.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class GridLayoutGroup : UIBehaviour
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        // The axis along which cells are filled first.
        public Axis startAxis;
    }
}
