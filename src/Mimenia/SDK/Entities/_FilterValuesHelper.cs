namespace Mimenia.SDK.Entities {
    /// <summary>
    /// Shortcuts to an entry's key-value filter data.
    /// </summary>
    public static class _FilterValuesHelper {
        /// <summary>
        /// The entry's value under the key, or the default when the entry has no such value.
        /// </summary>
        public static T GetValue<T>(this DatabaseEntry _entry, string _key, T _default = default(T)) {
            var locals = Filter<FilterValuesGlobalData, FilterValuesLocalData>.GetLocals(_entry);
            return locals == null ? _default : locals.GetValue(_key, _default);
        }
    }
}
