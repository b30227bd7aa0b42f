// Stand-in for Unity's asset loading (internal): the one small reader of the JSON assets under Assets/Resources.
// It sets saved fields as Unity's deserializer would. Formats:
//   prefab:  {"name","active","tag","layer","position","rotation"(euler),"scale",
//             "components":[{"type":"TypeName","enabled":true,"<field>":value,...}],"children":[<prefab objects>]}
//   asset:   {"type":"TypeName","<field>":value,...} (a ScriptableObject, or another engine object)
// Values: numbers, strings, bools; enums by name or number; arrays for arrays/List<T>; objects for [Serializable]
// classes/structs; [x,y(,z(,w))] or {"x":..} for vectors/colors (a 3-array for a Quaternion is euler angles).
// For an engine-object field: a string is the Resources path of another asset ("./a/b" is the object at that path in
// the same prefab, "." its root); a JSON object makes a child object carrying the component (prefab-object form, or
// {"type":"Text","name":..., fields...}) or, for other object types, an inline asset {"type":..., fields...}.
// A key matches the field of that name, its [FormerlySerializedAs] name, or "m_Key" / "_key" (for engine structs
// and a {"type":"RectTransform"} entry: a settable property, e.g. "sizeDelta", "anchoredPosition").
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine {
    internal static class AssetReader {
        sealed class Context {
            internal string file;
            internal GameObject root, current;
            internal bool jsonUtility;
            internal readonly List<(object target, JObject json)> pending = new List<(object, JObject)>();
        }

        static readonly HashSet<string> objectKeys = new HashSet<string> {
            "name", "active", "tag", "layer", "position", "rotation", "scale", "components", "children"
        };

        internal static Object ReadFile(string file, string path, Action<Object> register) {
            JObject json;
            try {
                json = JObject.Parse(File.ReadAllText(file));
            } catch (Exception e) {
                Debug.LogError("Cannot read asset " + file + ": " + e.Message);
                return null;
            }
            var ctx = new Context { file = file };
            if (json["type"] != null && json["components"] == null && json["children"] == null) {
                var type = Serialized.FindType((string)json["type"]);
                if (type == null || !typeof(Object).IsAssignableFrom(type)) {
                    Debug.LogError(file + ": unknown asset type " + json["type"]);
                    return null;
                }
                var asset = (Object)Serialized.New(type);
                asset.name = Path.GetFileName(path);
                register(asset);
                ReadAsset(asset, json, ctx);
                return asset;
            }
            var go = BuildObject(json, null, ctx, Path.GetFileName(path), register);
            ReadPending(ctx);
            return go;
        }

        /// <summary>The loaded object as the type asked for: a prefab's component, a component's object.</summary>
        internal static Object Adapt(Object o, Type type) {
            if (o == null) return null;
            if (type.IsInstanceOfType(o)) return o;
            if (o is GameObject g && typeof(Component).IsAssignableFrom(type)) return g.GetComponent(type);
            if (o is Component c && type == typeof(GameObject)) return c.gameObject;
            // When the object is of neither fitting kind, this stub logs a warning and gives null,
            // while Unity's Resources.Load asked for a type the asset does not have gives null
            // without a message.
            Debug.LogWarning("'" + o.name + "' is a " + o.GetType().Name + ", not a " + type.Name);
            return null;
        }

        static void ReadAsset(Object asset, JObject json, Context ctx) {
            if (json["name"] != null) asset.name = (string)json["name"];
            ReadFields(asset, json, ctx, "type");
            if (asset is ScriptableObject so) Lifecycle.WakeAsset(so);
        }

        static GameObject BuildObject(JObject j, Transform parent, Context ctx, string defaultName, Action<Object> register = null) {
            var go = new GameObject((string)j["name"] ?? defaultName, true);
            if (parent != null) {
                go.template = false;
                go.transform.parentRef = parent;
                parent.children.Add(go.transform);
            }
            if (ctx.root == null) { ctx.root = go; register?.Invoke(go); }
            if (j["active"] != null) go.self = (bool)j["active"];
            if (j["tag"] != null) go.tag = (string)j["tag"];
            if (j["layer"] is JToken layer)
                go.layer = layer.Type == JTokenType.String ? LayerMask.NameToLayer((string)layer) : (int)layer;
            if (j["position"] != null) go.transform.localPosition = (Vector3)Value(j["position"], typeof(Vector3), null, ctx, null);
            if (j["rotation"] != null) {
                var e = (Vector3)Value(j["rotation"], typeof(Vector3), null, ctx, null);
                go.transform.localRotation = Transform.Euler(e.x, e.y, e.z);
            }
            if (j["scale"] != null) go.transform.localScale = (Vector3)Value(j["scale"], typeof(Vector3), null, ctx, null);
            foreach (var p in j.Properties())
                if (!objectKeys.Contains(p.Name)) Debug.LogWarning(ctx.file + ": unknown object key '" + p.Name + "'");
            var claimed = new HashSet<Component>(ReferenceEqualityComparer.Instance);
            if (j["components"] is JArray comps)
                foreach (var entry in comps) {
                    var e = (JObject)entry;
                    var type = Serialized.FindType((string)e["type"]);
                    if (type == null || !typeof(Component).IsAssignableFrom(type)) {
                        Debug.LogError(ctx.file + ": unknown component type " + e["type"]);
                        continue;
                    }
                    Component c = null;
                    foreach (var have in go.components)
                        if (have.GetType() == type && !claimed.Contains(have)) { c = have; break; }
                    if (c == null || (!(c is Transform) && claimed.Contains(c))) c = go.AddComponentRaw(type);
                    if (c is Transform) c = go.transform;
                    claimed.Add(c);
                    if (c is Behaviour b && e["enabled"] != null) b.enabledFlag = (bool)e["enabled"];
                    ctx.pending.Add((c, e));
                }
            if (j["children"] is JArray kids)
                foreach (var child in kids) BuildObject((JObject)child, go.transform, ctx, "GameObject");
            return go;
        }

        static void ReadPending(Context ctx) {
            for (int i = 0; i < ctx.pending.Count; i++) {
                var (target, json) = ctx.pending[i];
                ctx.current = ((Component)target).gameObject;
                ReadFields(target, json, ctx, "type", "enabled");
            }
        }

        /// <summary>Sets the saved fields named by the JSON keys (except `skip`); then empty values for the rest.</summary>
        internal static void ReadFields(object target, JObject json, object context, params string[] skip) {
            var ctx = context as Context ?? new Context { jsonUtility = true, file = "JSON" };
            var type = target.GetType();
            var fields = Serialized.Fields(type);
            foreach (var p in json.Properties()) {
                if (Array.IndexOf(skip, p.Name) >= 0) continue;
                var f = Match(fields, p.Name);
                if (f != null) {
                    f.SetValue(target, Value(p.Value, f.FieldType, f.GetValue(target), ctx, p.Name));
                    continue;
                }
                if ((type.IsValueType && Serialized.IsEngine(type)) || target is Transform) {
                    var prop = type.GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public);
                    if (prop != null && prop.CanWrite) {
                        prop.SetValue(target, Value(p.Value, prop.PropertyType, null, ctx, p.Name));
                        continue;
                    }
                }
                if (p.Name == "name" && target is Object) continue;
                if (!ctx.jsonUtility) Debug.LogWarning(ctx.file + ": " + type.Name + " has no saved field '" + p.Name + "'");
            }
            Serialized.FillNulls(target);
            if (target is ISerializationCallbackReceiver r) Serialized.Guard(r.OnAfterDeserialize);
        }

        static FieldInfo Match(FieldInfo[] fields, string key) {
            string m = "m_" + char.ToUpperInvariant(key[0]) + key.Substring(1), u = "_" + key;
            foreach (var f in fields) if (f.Name == key) return f;
            foreach (var f in fields)
                foreach (Serialization.FormerlySerializedAsAttribute a in f.GetCustomAttributes(typeof(Serialization.FormerlySerializedAsAttribute), false))
                    if (a.oldName == key) return f;
            foreach (var f in fields) if (f.Name == m || f.Name == u) return f;
            return null;
        }

        static object Value(JToken tok, Type type, object existing, Context ctx, string key) {
            if (tok.Type == JTokenType.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(Object).IsAssignableFrom(type)) return Reference(tok, type, ctx, key);
            if (type == typeof(string)) return tok.Type == JTokenType.String ? (string)tok : tok.ToString(Newtonsoft.Json.Formatting.None);
            if (type.IsEnum) {
                if (tok.Type == JTokenType.String) return Enum.Parse(type, ((string)tok).Replace('|', ','), true);
                return Enum.ToObject(type, (long)tok);
            }
            if (type.IsPrimitive) return Convert.ChangeType(((JValue)tok).Value, type, CultureInfo.InvariantCulture);
            var element = Serialized.ElementType(type);
            if (element != null) {
                if (!(tok is JArray arr)) {
                    Debug.LogWarning(ctx.file + ": '" + key + "' wants an array");
                    return existing;
                }
                if (type.IsArray) {
                    var a = Array.CreateInstance(element, arr.Count);
                    for (int i = 0; i < arr.Count; i++) a.SetValue(Value(arr[i], element, null, ctx, key), i);
                    return a;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in arr) list.Add(Value(item, element, null, ctx, key));
                return list;
            }
            if (type == typeof(Quaternion) && tok is JArray e3 && e3.Count == 3)
                return Transform.Euler((float)e3[0], (float)e3[1], (float)e3[2]);
            var obj = existing ?? Serialized.New(type);
            if (tok is JArray positional) {
                var fields = new List<FieldInfo>(type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic));
                fields.Sort((x, y) => x.MetadataToken.CompareTo(y.MetadataToken));
                for (int i = 0; i < positional.Count && i < fields.Count; i++)
                    fields[i].SetValue(obj, Value(positional[i], fields[i].FieldType, null, ctx, key));
                return obj;
            }
            if (tok is JObject jo) {
                ReadFields(obj, jo, ctx);
                return obj;
            }
            Debug.LogWarning(ctx.file + ": '" + key + "' cannot take " + tok.Type);
            return existing;
        }

        static Object Reference(JToken tok, Type type, Context ctx, string key) {
            if (ctx.jsonUtility) {
                return tok is JObject r && r["instanceID"] != null ? Adapt(Object.FromInstanceId((int)r["instanceID"]), type) : null;
            }
            if (tok.Type == JTokenType.String) {
                var s = (string)tok;
                if (s == "." || s.StartsWith("./")) {
                    var t = ctx.root == null ? null : s == "." ? ctx.root.transform : ctx.root.transform.Find(s.Substring(2));
                    if (t == null) { Debug.LogWarning(ctx.file + ": no object at " + s); return null; }
                    return Adapt(t.gameObjectRef, type);
                }
                return Resources.Load(s, type);
            }
            if (tok is JObject jo) {
                if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) {
                    var form = jo;
                    if (jo["type"] != null && jo["components"] == null && jo["children"] == null) {
                        var comp = (JObject)jo.DeepClone();
                        comp.Remove("name");
                        form = new JObject { ["name"] = jo["name"] ?? key, ["components"] = new JArray(comp) };
                    }
                    GameObject go;
                    if (ctx.current != null) {
                        go = BuildObject(form, ctx.current.transform, ctx, key);
                    } else {
                        var sub = new Context { file = ctx.file };
                        go = BuildObject(form, null, sub, key);
                        ReadPending(sub);
                    }
                    return Adapt(go, type);
                }
                var t = jo["type"] != null ? Serialized.FindType((string)jo["type"]) : type;
                if (t == null || !type.IsAssignableFrom(t)) {
                    Debug.LogError(ctx.file + ": '" + key + "' cannot hold type " + jo["type"]);
                    return null;
                }
                var asset = (Object)Serialized.New(t);
                asset.name = t.Name;
                ReadAsset(asset, jo, new Context { file = ctx.file });
                return asset;
            }
            Debug.LogWarning(ctx.file + ": '" + key + "' wants an object reference, got " + tok.Type);
            return null;
        }
    }
}
