// Host-only API of the Unity stand-in (not Unity's): the host (start/, tests) starts the engine, registers scene
// builders and runs frames. It keeps the scene's root objects, the living scripts and the pending destroys.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    public static class Engine {
        /// <summary>The fixed frame step (seconds).</summary>
        public const float DeltaTime = 1f / 30f;

        internal enum Phase { Idle, Start, Update, Coroutines, LateUpdate, EndOfFrame, Destroy }
        internal static Phase phase;

        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly HashSet<MonoBehaviour> registered = new HashSet<MonoBehaviour>();
        static readonly List<(Object obj, float due)> pendingDestroy = new List<(Object, float)>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static Scene? building;
        static List<GameObject> deferred;
        static bool quit;

        /// <summary>(Re)starts the engine: clears scenes, objects, time and saved-prefs cache;
        /// Resources.Load reads from `assetsRoot` (the repository's Assets/Resources).</summary>
        public static void Start(string assetsRoot) {
            foreach (var go in roots.ToArray()) Forget(go);
            roots.Clear();
            behaviours.Clear();
            registered.Clear();
            pendingDestroy.Clear();
            scenes.Clear();
            Coroutines.all.Clear();
            building = null;
            deferred = null;
            quit = false;
            phase = Phase.Idle;
            Time.Reset();
            SceneManager.Reset();
            PlayerPrefs.Reset();
            Input.Reset();
            EventSystems.EventSystem.pressed = null;
            Resources.Reset(assetsRoot);
        }

        static void Forget(GameObject go) {
            go.MarkDestroyed();
            foreach (var c in go.components) c.MarkDestroyed();
            foreach (var child in go.transform.children) Forget(child.gameObjectRef);
        }

        /// <summary>One frame: time advances; pending scene loads; Start for new scripts; Update; coroutines;
        /// LateUpdate; end-of-frame coroutines; then the objects given to Destroy are removed.</summary>
        public static void Frame() {
            if (quit) return;
            Time.Advance(DeltaTime);
            phase = Phase.Start;
            SceneManager.Process();
            for (int pass = 0; pass < 100; pass++) {
                bool any = false;
                foreach (var mb in behaviours.ToArray())
                    if (!mb.started && !mb.destroyed && mb.isActiveAndEnabled) {
                        mb.started = true;
                        any = true;
                        Lifecycle.Call(mb, "Start");
                    }
                if (!any) break;
            }
            phase = Phase.Update;
            foreach (var mb in behaviours.ToArray())
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) Lifecycle.Call(mb, "Update");
            phase = Phase.Coroutines;
            Coroutines.Resume(false);
            phase = Phase.LateUpdate;
            foreach (var mb in behaviours.ToArray())
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) Lifecycle.Call(mb, "LateUpdate");
            phase = Phase.EndOfFrame;
            Coroutines.Resume(true);
            phase = Phase.Destroy;
            var due = pendingDestroy.FindAll(p => p.due <= Time.time);
            pendingDestroy.RemoveAll(p => p.due <= Time.time);
            foreach (var p in due) DestroyNow(p.obj);
            phase = Phase.Idle;
        }

        public static void Frames(int n) {
            for (int i = 0; i < n && !quit; i++) Frame();
        }

        /// <summary>Runs frames until realtimeSinceStartup has advanced by `seconds`.</summary>
        public static void Wait(float seconds) {
            double end = Time.realtime + seconds - 1e-6;
            while (Time.realtime < end && !quit) Frame();
        }

        /// <summary>SceneManager.LoadScene/LoadSceneAsync(name) run `build`, which makes the scene's root objects.</summary>
        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        /// <summary>The root objects alive now (all scenes, DontDestroyOnLoad included), in creation order.</summary>
        public static IReadOnlyList<GameObject> Roots => RootsAlive();

        /// <summary>The object at a path of names from a root ("GUI/UIBank/closeButton"), active or not.</summary>
        public static GameObject Find(string path) {
            var parts = path.Split(new[] { '/' }, 2);
            foreach (var root in RootsAlive()) {
                if (root.name != parts[0]) continue;
                if (parts.Length == 1) return root;
                var t = root.transform.Find(parts[1]);
                if (t != null) return t.gameObjectRef;
            }
            return null;
        }

        /// <summary>What Application.Quit does: OnApplicationQuit on every script, then OnDisable/OnDestroy of all
        /// objects; PlayerPrefs are written. Later frames do nothing.</summary>
        public static void Quit() {
            if (quit) return;
            foreach (var mb in behaviours.ToArray())
                if (!mb.destroyed && mb.gameObjectRef.live) Lifecycle.Call(mb, "OnApplicationQuit");
            foreach (var go in RootsAlive()) DestroyNow(go);
            PlayerPrefs.Save();
            quit = true;
        }

        /// <summary>What the app going to the background (`paused`) or coming back does: OnApplicationPause(paused) on
        /// every script.</summary>
        public static void Pause(bool paused) {
            foreach (var mb in behaviours.ToArray())
                if (!mb.destroyed && mb.gameObjectRef.live) Lifecycle.Call(mb, "OnApplicationPause", paused);
        }

        // ---- internal bookkeeping ----

        internal static List<GameObject> RootsAlive() => roots.FindAll(g => !g.destroyed);

        internal static void AddRoot(GameObject go) {
            if (go.template || roots.Contains(go)) return;
            roots.Add(go);
            go.scene = building ?? SceneManager.active;
        }

        internal static void RemoveRoot(GameObject go) => roots.Remove(go);

        internal static List<Transform> RootTransforms(GameObject go) =>
            roots.FindAll(g => g.scene.data == go.scene.data).ConvertAll(g => g.transform);

        internal static void SetRootIndex(GameObject go, int index) {
            var same = roots.FindAll(g => g.scene.data == go.scene.data);
            same.Remove(go);
            same.Insert(Math.Max(0, Math.Min(index, same.Count)), go);
            int k = 0;
            for (int i = 0; i < roots.Count; i++)
                if (roots[i].scene.data == go.scene.data) roots[i] = same[k++];
        }

        internal static IEnumerable<Component> AllComponents() {
            var stack = new Stack<Transform>();
            var list = RootsAlive();
            for (int i = list.Count - 1; i >= 0; i--) stack.Push(list[i].transform);
            while (stack.Count > 0) {
                var t = stack.Pop();
                foreach (var c in t.gameObjectRef.components.ToArray())
                    if (!c.destroyed) yield return c;
                for (int i = t.children.Count - 1; i >= 0; i--) stack.Push(t.children[i]);
            }
        }

        internal static void Register(MonoBehaviour mb) {
            if (registered.Add(mb)) behaviours.Add(mb);
        }

        internal static void Unregister(MonoBehaviour mb) {
            if (registered.Remove(mb)) behaviours.Remove(mb);
        }

        internal static void ScheduleDestroy(Object obj, float due) {
            if (!pendingDestroy.Exists(p => ReferenceEquals(p.obj, obj))) pendingDestroy.Add((obj, due));
        }

        internal static void DestroyNow(Object obj) => Lifecycle.DestroyNow(obj);

        internal static Action SceneBuilder(string name) => scenes.TryGetValue(name, out var b) ? b : null;

        /// <summary>Runs a scene's builder; the objects it makes come alive (Awake/OnEnable) after all are made.</summary>
        internal static void BuildScene(Scene scene, Action build) {
            var outer = (building, deferred);
            building = scene;
            deferred = new List<GameObject>();
            try {
                build();
            } catch (Exception e) {
                Debug.LogException(e);
            }
            var wake = deferred;
            (building, deferred) = outer;
            foreach (var go in wake)
                if (!go.destroyed && go.live) Lifecycle.Activate(go);
        }

        internal static bool DeferActivation(GameObject go) {
            if (deferred == null) return false;
            deferred.Add(go);
            return true;
        }
    }
}
