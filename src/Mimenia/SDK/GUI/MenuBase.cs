using UnityEngine;

namespace Mimenia.SDK.GUI
{
    /// <summary>
    /// A menu panel. Unlike a window it gets the transparent backdrop from WindowBackground, which
    /// blocks taps on the map without darkening it.
    /// </summary>
    public class MenuBase : MonoBehaviour
    {
    }
}
