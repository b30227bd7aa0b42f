using UnityEngine;

namespace Mimenia.SDK.GUI
{
    /// <summary>
    /// Base of the GUI parts that are looked up by their type. Windows use it as
    /// GUIElement&lt;WindowBase&gt;, so any window can reach another one with GetElement.
    /// </summary>
    public abstract class GUIElement<T> : MonoBehaviour where T : GUIElement<T>
    {
        /// <summary>
        /// The element of exactly type U under the GUI manager; it is made from its prefab when it
        /// is not there yet, and null when there is neither.
        /// </summary>
        public static U GetElement<U>() where U : T
        {
            return GUIManager.Instance.GetWindow(typeof(U)) as U;
        }
    }
}
