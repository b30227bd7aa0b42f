using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Entities {
    /// <summary>
    /// Per-entry filter data: the local data objects of the filters the entry belongs to, at most
    /// one of each type.
    /// </summary>
    public class ComponentFilterSettings : ScriptableObject, iComponentSettings {
        public List<ScriptableObject> Values = new List<ScriptableObject>();

        /// <summary>
        /// The local data of type T, or null.
        /// </summary>
        public T GetValue<T>() where T : ScriptableObject {
            foreach (var value in Values) {
                var result = value as T;
                if (result != null) {
                    return result;
                }
            }
            return null;
        }
    }
}
