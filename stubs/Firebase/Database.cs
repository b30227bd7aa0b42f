// Stand-in for Firebase Realtime Database (Firebase.Database): the data snapshots and change events the game's
// friend data reads. The database's nodes are the JSON of the file <Application.persistentDataPath>/firebase.json
// (the data folder, env GAME_DATA_DIR), e.g. a friend's node by their Facebook id:
//   {"101": {"level": 3, "gifts": {"g1": {"entity": "g1", "sender": "101", "date": 0, "state": "1"}}}}
// There is none by default: without that file the database is empty. A handler added to a reference's ChildAdded
// hears each child held at that path at once, inside the call, as a new listener first hears them; nothing here
// writes to the database, so ChildChanged and ChildRemoved are never raised. A snapshot is an in-memory node: a key
// and a value that is a leaf (string, number, bool), a list, or a dictionary of child nodes by key; nothing is
// fetched or sent.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Firebase.Database {
    public class FirebaseDatabase {
        const string DataFile = "firebase.json";

        public static FirebaseDatabase DefaultInstance { get; } = new FirebaseDatabase();

        /// <summary>The node at a path ("a/b") of the database.</summary>
        public DatabaseReference GetReference(string path) {
            var file = Path.Combine(Application.persistentDataPath, DataFile);
            var root = new DataSnapshot(null, File.Exists(file) ? Plain(JToken.Parse(File.ReadAllText(file))) : null);
            return new DatabaseReference(root.Child(path));
        }

        /// <summary>A JSON value as a snapshot's value: a dictionary, a list or a leaf.</summary>
        static object Plain(JToken token) {
            var map = token as JObject;
            if (map != null)
                return map.Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
            var list = token as JArray;
            if (list != null)
                return list.Select(Plain).ToList();
            return ((JValue)token).Value;
        }
    }

    public class DatabaseReference {
        readonly DataSnapshot node;

        public DatabaseReference(DataSnapshot node) {
            this.node = node;
        }

        public event EventHandler<ChildChangedEventArgs> ChildAdded {
            add {
                foreach (var child in node.Children)
                    value(this, new ChildChangedEventArgs(child));
            }
            remove {
                // no listener is kept: nothing is raised after the first children
            }
        }

#pragma warning disable CS0067 // raised by a change to the database, which nothing here makes
        public event EventHandler<ChildChangedEventArgs> ChildChanged;
        public event EventHandler<ChildChangedEventArgs> ChildRemoved;
#pragma warning restore CS0067
    }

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
        public ChildChangedEventArgs(DataSnapshot snapshot) {
            Snapshot = snapshot;
        }

        public DataSnapshot Snapshot { get; private set; }
        public DatabaseError DatabaseError { get; private set; }
    }

    public class DatabaseError {
    }
}
