using Mimenia.SDK.Entities;

namespace Mimenia.SDK {
    /// <summary>
    /// Reads the designer values of a catalogue entry by key.
    /// </summary>
    public static class FilterValues {
        public static T GetValue<T>(DatabaseEntry _entry, string _key, T _default) {
            return _FilterValuesHelper.GetValue(_entry, _key, _default);
        }
    }
}
