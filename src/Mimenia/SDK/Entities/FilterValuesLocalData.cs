using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Mimenia.SDK.Entities {
    /// <summary>
    /// One catalogue entry's designer values by key: a number, a text or a reference to another
    /// asset (an item, an entity, a task generator, a skeleton ...).
    /// </summary>
    public class FilterValuesLocalData : ScriptableObject {
        [Serializable]
        public class Entry {
            public string Key;
            public double Number;
            public string Text;
            public UnityEngine.Object Reference;
        }

        public List<Entry> Values = new List<Entry>();

        /// <summary>
        /// The value under the key converted to T, or the default when the key is missing or its
        /// value does not fit T. Asset types read the reference, strings the text, numbers,
        /// booleans and enums the number.
        /// </summary>
        public T GetValue<T>(string _key, T _default = default(T)) {
            Entry entry = Values.Find(e => e.Key == _key);
            if (entry == null) {
                return _default;
            }

            Type type = typeof(T);
            if (typeof(UnityEngine.Object).IsAssignableFrom(type)) {
                object reference = entry.Reference;
                return reference is T ? (T)reference : _default;
            }
            if (type == typeof(string)) {
                return entry.Text == null ? _default : (T)(object)entry.Text;
            }
            if (type == typeof(bool)) {
                return (T)(object)(entry.Number != 0);
            }
            if (type.IsEnum) {
                return (T)Enum.ToObject(type, (long)entry.Number);
            }
            try {
                return (T)Convert.ChangeType(entry.Number, type, CultureInfo.InvariantCulture);
            }
            catch (Exception) {
                return _default;
            }
        }
    }
}
