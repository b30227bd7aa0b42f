// Stand-in for UnityEngine.JsonUtility (Unity engine): JSON of an object's saved fields (Unity's rule); engine-object
// references are written as {"instanceID":N}, enums as numbers.
using System;
using System.Collections;
using Newtonsoft.Json.Linq;

namespace UnityEngine {
    /// <summary>
    /// Converts an object's saved fields to a JSON object and back: Write walks the fields through
    /// Value, which recurses into lists and nested objects, giving an empty object past nesting
    /// depth 7; reading fills fields through AssetReader.ReadFields.
    /// </summary>
    public static class JsonUtility {
        public static string ToJson(object obj) => obj == null ? "" : Write(obj, 0).ToString(Newtonsoft.Json.Formatting.None);

        public static T FromJson<T>(string json) {
            if (typeof(Object).IsAssignableFrom(typeof(T)))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + typeof(T).Name + ".'");
            if (string.IsNullOrEmpty(json)) return default;
            object obj = Serialized.New(typeof(T));
            AssetReader.ReadFields(obj, JObject.Parse(json), null);
            return (T)obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite) {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            AssetReader.ReadFields(objectToOverwrite, JObject.Parse(json), null);
        }

        static JObject Write(object obj, int depth) {
            if (obj is ISerializationCallbackReceiver r) Serialized.Guard(r.OnBeforeSerialize);
            var o = new JObject();
            foreach (var f in Serialized.Fields(obj.GetType()))
                o[f.Name] = Value(f.GetValue(obj), f.FieldType, depth);
            return o;
        }

        static JToken Value(object v, Type type, int depth) {
            if (typeof(Object).IsAssignableFrom(type)) {
                var u = v as Object;
                return new JObject { ["instanceID"] = u == null ? 0 : u.instanceId };
            }
            if (v == null) return type == typeof(string) ? new JValue("") : (JToken)(Serialized.ElementType(type) != null ? new JArray() : new JObject());
            if (type.IsEnum) return new JValue(Convert.ToInt64(v));
            if (type.IsPrimitive || v is string) return new JValue(v);
            var e = Serialized.ElementType(type);
            if (e != null) {
                var arr = new JArray();
                foreach (var item in (IEnumerable)v) arr.Add(Value(item, e, depth + 1));
                return arr;
            }
            return depth > 7 ? new JObject() : Write(v, depth + 1);
        }
    }
}
