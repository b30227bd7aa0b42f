using UnityEngine;

namespace Mimenia.SDK.Entities {
    /// <summary>
    /// The shared side of the key-value filter. Every key is optional per entry, and readers pass
    /// the default themselves, so nothing is held here.
    /// </summary>
    public class FilterValuesGlobalData : ScriptableObject {
    }
}
