// Stand-in for Unity's serialization rules (internal): which fields are saved (public or [SerializeField], not static,
// readonly or [NonSerialized], of a type Unity saves), new objects' saved fields never null (as after Unity loads
// them), deep copies of saved values, and type lookup by name for the asset reader.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine {
    internal static class Serialized {
        const int MaxDepth = 7;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

        /// <summary>The saved fields of a type, base classes first.</summary>
        internal static FieldInfo[] Fields(Type type) {
            if (fieldCache.TryGetValue(type, out var cached)) return cached;
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                chain.Insert(0, t);
            var list = new List<FieldInfo>();
            foreach (var t in chain)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                        && IsSaved(f.FieldType, true))
                        list.Add(f);
            return fieldCache[type] = list.ToArray();
        }

        static bool IsSystem(Type t) {
            var n = t.Assembly.GetName().Name;
            return n == "mscorlib" || n == "netstandard" || n.StartsWith("System") || n.StartsWith("Newtonsoft");
        }

        internal static bool IsEngine(Type t) => t.Assembly == typeof(Object).Assembly;

        internal static Type ElementType(Type t) {
            if (t.IsArray && t.GetArrayRank() == 1) return t.GetElementType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        /// <summary>Whether Unity saves a field of this type.</summary>
        internal static bool IsSaved(Type t, bool collections) {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            var e = ElementType(t);
            if (e != null) return collections && IsSaved(e, false);
            if (t.IsAbstract || t.IsInterface || t.IsPointer || typeof(Delegate).IsAssignableFrom(t) || IsSystem(t)) return false;
            if (t.IsValueType && IsEngine(t)) return true;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        /// <summary>A saved class or struct whose fields are saved one by one.</summary>
        internal static bool IsComposite(Type t) =>
            !t.IsPrimitive && !t.IsEnum && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && ElementType(t) == null;

        internal static object New(Type type) {
            try {
                return Activator.CreateInstance(type, true);
            } catch (MissingMethodException) {
                return RuntimeHelpers.GetUninitializedObject(type);
            }
        }

        /// <summary>Saved strings, lists, arrays and [Serializable] class values that are null become empty, as after
        /// Unity has loaded an object.</summary>
        internal static void FillNulls(object target, int depth = 0) {
            if (target == null || depth > MaxDepth) return;
            foreach (var f in Fields(target.GetType())) {
                var t = f.FieldType;
                var v = f.GetValue(target);
                if (v == null) {
                    v = Empty(t, depth);
                    if (v != null) f.SetValue(target, v);
                } else if (IsComposite(t) && !t.IsValueType) {
                    FillNulls(v, depth + 1);
                }
            }
        }

        static object Empty(Type t, int depth) {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (ElementType(t) != null) return Activator.CreateInstance(t);
            if (IsComposite(t) && !t.IsValueType && depth < MaxDepth) {
                var o = New(t);
                FillNulls(o, depth + 1);
                return o;
            }
            return null;
        }

        /// <summary>Copies the saved fields of `src` into `dst` (same type); engine objects in `map` are replaced by
        /// their copies.</summary>
        internal static void CopyFields(object src, object dst, IDictionary<Object, Object> map, int depth = 0) {
            if (src is ISerializationCallbackReceiver before) Guard(before.OnBeforeSerialize);
            foreach (var f in Fields(src.GetType()))
                f.SetValue(dst, Copy(f.GetValue(src), f.FieldType, map, depth, f.GetValue(dst)));
            if (dst is ISerializationCallbackReceiver after) Guard(after.OnAfterDeserialize);
        }

        internal static void Guard(Action a) {
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>A saved class value is copied into the instance the copy's own field initializer made, if any, so
        /// its unsaved fields keep their initial values (as when Unity loads an object).</summary>
        static object Copy(object v, Type declared, IDictionary<Object, Object> map, int depth, object existing = null) {
            if (v == null) return Empty(declared, depth);
            if (v is Object o) return map.TryGetValue(o, out var c) ? c : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || (t.IsValueType && IsEngine(t))) return v;
            var e = ElementType(t);
            if (t.IsArray) {
                var src = (Array)v;
                var arr = Array.CreateInstance(e, src.Length);
                for (int i = 0; i < src.Length; i++) arr.SetValue(Copy(src.GetValue(i), e, map, depth + 1), i);
                return arr;
            }
            if (e != null) {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)v) list.Add(Copy(item, e, map, depth + 1));
                return list;
            }
            if (depth > MaxDepth || !IsSaved(t, false)) return null;
            var copy = existing != null && existing.GetType() == t ? existing : New(t);
            CopyFields(v, copy, map, depth + 1);
            return copy;
        }

        /// <summary>A type by full name ("A.B", "A+B" or "A.B.C" for nested) or simple name, across the loaded
        /// assemblies; the game's own types first.</summary>
        internal static Type FindType(string name) {
            if (string.IsNullOrEmpty(name)) return null;
            if (typeCache.TryGetValue(name, out var found)) return found;
            var matches = new List<Type>();
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies()) {
                var an = asm.GetName().Name;
                if (an == "mscorlib" || an == "netstandard" || an.StartsWith("System") || an.StartsWith("Microsoft")) continue;
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (var t in types)
                    if (t != null && (t.FullName == name || t.FullName?.Replace('+', '.') == name || t.Name == name))
                        matches.Add(t);
            }
            matches.Sort((a, b) => Rank(a, name).CompareTo(Rank(b, name)));
            found = matches.Count > 0 ? matches[0] : null;
            if (matches.Count > 1 && Rank(matches[0], name) == Rank(matches[1], name))
                Debug.LogWarning("Type name '" + name + "' is ambiguous; using " + found.FullName);
            return typeCache[name] = found;
        }

        static int Rank(Type t, string name) =>
            (t.FullName == name || t.FullName?.Replace('+', '.') == name ? 0 : 2) + (t.Assembly == typeof(Object).Assembly ? 1 : 0);
    }
}
