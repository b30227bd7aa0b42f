using UnityEngine;

namespace Mimenia.SDK.Entities {
    /// <summary>
    /// Reads a filter's data: TGlobal is the filter's shared side, TLocal what one catalogue entry
    /// holds for it, kept in the entry's ComponentFilterSettings.
    /// </summary>
    public static class Filter<TGlobal, TLocal>
        where TGlobal : ScriptableObject
        where TLocal : ScriptableObject {

        /// <summary>
        /// The entry's local data, or null when the entry has no filter settings or no data of
        /// this filter.
        /// </summary>
        public static TLocal GetLocals(DatabaseEntry _entry) {
            if (_entry == null) {
                return null;
            }
            var settings = _entry.GetSettings<ComponentFilterSettings>();
            return settings == null ? null : settings.GetValue<TLocal>();
        }
    }
}
