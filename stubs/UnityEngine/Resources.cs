// Stand-in for UnityEngine.Resources (Unity engine): Load(path) reads <assetsRoot>/<path>.json through the asset
// reader (loaded prefabs stay as templates outside the scene); missing art becomes a blank placeholder named by the path.
// A TextAsset is the file's text as it is (<path>.json or <path>.txt).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine {
    public static class Resources {
        static string root = "";
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        internal static void Reset(string assetsRoot) {
            root = assetsRoot ?? "";
            foreach (var o in cache.Values) o.MarkDestroyed();
            cache.Clear();
        }

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        internal static Object Load(string path, Type type) {
            if (!cache.TryGetValue(path, out var obj) || obj.destroyed) {
                cache.Remove(path);
                var file = Path.Combine(root, path + ".json");
                if (type == typeof(TextAsset)) {
                    if (!File.Exists(file)) file = Path.Combine(root, path + ".txt");
                    if (!File.Exists(file)) return null;
                    obj = cache[path] = new TextAsset { name = Path.GetFileName(path), content = File.ReadAllText(file) };
                } else if (File.Exists(file)) obj = AssetReader.ReadFile(file, path, o => cache[path] = o);
                else if (IsArt(type)) {
                    obj = (Object)Serialized.New(type);
                    obj.name = Path.GetFileName(path);
                    cache[path] = obj;
                } else return null;
            }
            return AssetReader.Adapt(obj, type);
        }

        /// <summary>A stand-in asset type (sprite, texture, material, clip, mesh, ...) that can be made blank.</summary>
        internal static bool IsArt(Type t) =>
            Serialized.IsEngine(t) && typeof(Object).IsAssignableFrom(t) && !typeof(Component).IsAssignableFrom(t)
            && t != typeof(GameObject) && t != typeof(Object) && !t.IsAbstract;

        /// <summary>Forgets a loaded asset (it stays usable where it is held; a later Load reads it anew).</summary>
        public static void UnloadAsset(Object assetToUnload) {
            foreach (var kv in new List<KeyValuePair<string, Object>>(cache))
                if (ReferenceEquals(kv.Value, assetToUnload)) cache.Remove(kv.Key);
        }
    }
}
