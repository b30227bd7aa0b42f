// Stand-in for UnityEngine.UI.LayoutElement (Unity UI): marks a layout child; no layout is computed.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
    }
}
