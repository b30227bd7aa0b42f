// Stand-in for Firebase Realtime Database (Firebase.Database): the data snapshots and change events the game's
// friend data reads. A snapshot is an in-memory node: a key and a value that is a leaf (string, number, bool), a
// list, or a dictionary of child nodes by key; nothing is fetched or sent.
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Firebase.Database {
    public class DataSnapshot {
        public DataSnapshot(string key, object value) {
            Key = key;
            Value = value;
        }

        public string Key { get; private set; }

        /// <summary>The node's value: a leaf, an IList, or an IDictionary of children; null when the node does not exist.</summary>
        public object Value { get; private set; }

        public bool HasChildren {
            get { return ChildCount() > 0; }
        }

        public IEnumerable<DataSnapshot> Children {
            get {
                var map = Value as IDictionary;
                if (map != null) {
                    foreach (DictionaryEntry entry in map)
                        yield return new DataSnapshot(Convert.ToString(entry.Key), entry.Value);
                    yield break;
                }
                var list = Value as IList;
                if (list != null) {
                    for (var i = 0; i < list.Count; i++)
                        yield return new DataSnapshot(i.ToString(), list[i]);
                }
            }
        }

        public bool HasChild(string path) {
            return Child(path).Value != null;
        }

        /// <summary>The node at a relative path ("a/b"); a snapshot with a null Value when there is none.</summary>
        public DataSnapshot Child(string path) {
            object value = Value;
            string key = Key;
            foreach (var part in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)) {
                key = part;
                var map = value as IDictionary;
                var list = value as IList;
                int index;
                if (map != null)
                    value = map.Contains(part) ? map[part] : null;
                else if (list != null && int.TryParse(part, out index) && index >= 0 && index < list.Count)
                    value = list[index];
                else
                    value = null;
            }
            return new DataSnapshot(key, value);
        }

        /// <summary>The node's value as JSON.</summary>
        public string GetRawJsonValue() {
            return JsonConvert.SerializeObject(Value);
        }

        int ChildCount() {
            var collection = Value as ICollection;
            return collection == null ? 0 : collection.Count;
        }
    }

    /// <summary>A change to a child of a watched node.</summary>
    public class ChildChangedEventArgs : EventArgs {
        public DataSnapshot Snapshot { get; private set; }
        public DatabaseError DatabaseError { get; private set; }
    }

    public class DatabaseError {
    }
}
