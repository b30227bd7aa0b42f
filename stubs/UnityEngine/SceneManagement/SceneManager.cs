// Stand-in for UnityEngine.SceneManagement (Unity engine): SceneManager, Scene and LoadSceneMode. A scene is made
// by the builder the host registered for its name (Engine.RegisterScene); loading completes at the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.SceneManagement {
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData {
        internal string name;
        internal SceneData(string name) { this.name = name; }
    }

    public struct Scene {
        internal SceneData data;
        internal Scene(SceneData data) { this.data = data; }

        public GameObject[] GetRootGameObjects() {
            var list = new List<GameObject>();
            // A Scene without data gives an empty array here. Unity throws an ArgumentException
            // for a scene that is not loaded.
            if (data != null)
                foreach (var go in Engine.RootsAlive())
                    if (go.scene.data == data) list.Add(go);
            return list.ToArray();
        }
    }

    public static class SceneManager {
        internal static Scene active, dontDestroyOnLoadScene;
        static readonly List<AsyncOperation> pending = new List<AsyncOperation>();

        public static event Action<Scene, Scene> activeSceneChanged;

        internal static void Reset() {
            active = new Scene(new SceneData(""));
            dontDestroyOnLoadScene = new Scene(new SceneData("DontDestroyOnLoad"));
            pending.Clear();
            activeSceneChanged = null;
        }

        public static Scene GetActiveScene() => active;

        /// <summary>The scene is made at the start of the next frame.</summary>
        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) {
            var build = Engine.SceneBuilder(sceneName);
            if (build == null) {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            var op = new AsyncOperation();
            op.activate = () => Load(sceneName, build, mode);
            pending.Add(op);
            return op;
        }

        /// <summary>At the start of a frame: completes the loads asked for before it, in order.</summary>
        internal static void Process() {
            while (pending.Count > 0 && pending[0].startFrame < Time.frameCountValue) {
                if (!pending[0].TryComplete()) return;
                pending.RemoveAt(0);
            }
        }

        static void Load(string name, Action build, LoadSceneMode mode) {
            var scene = new Scene(new SceneData(name));
            if (mode == LoadSceneMode.Single) {
                foreach (var go in Engine.RootsAlive())
                    if (go.scene.data != dontDestroyOnLoadScene.data) Engine.DestroyNow(go);
            }
            var old = active;
            if (mode == LoadSceneMode.Single) {
                active = scene;
                Time.levelLoadTime = Time.scaled;
            }
            Engine.BuildScene(scene, build);
            if (mode == LoadSceneMode.Single) activeSceneChanged?.Invoke(old, scene);
        }
    }
}
