// The host's part of the game: it starts the Unity stand-in, registers the scene builders, loads the boot scene
// and runs frames. Standard input takes one command a line, the stand-in for the screen and the finger.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Start {
    public static class Program {
        public const string BootScene = "boot";
        /// <summary>The game scene: the one the Preloader's RoomName names (Assets/Resources/Preloader.json).</summary>
        public const string GameScene = "main";

        /// <summary>The prefabs under Assets/Resources that each scene holds, in the order they are made (and wake):
        /// the databases before the Player, the A* graph before the load, the camera before the map, AreaManager
        /// before AreaHighlight, the Player (in its Group) before Players.</summary>
        public static readonly Dictionary<string, string[]> Scenes = new Dictionary<string, string[]> {
            { BootScene, new[] { "Preloader", "Game/WebGLGateway" } },
            { GameScene, new[] {
                "Game/DataManager", "Game/AstarPath", "Game/GameCamera", "Game/EventSystem", "Game/IAPUnityWrapper", "Game/GUI",
                "Game/Bubbles", "Game/Statistics", "Game/Tapjoy",
                "Game/AreaManager", "Game/AreaHighlight", "Game/MapSimple", "Game/Map", "Game/TheRoad", "Game/Path",
                "Game/RoadHighlight", "Game/SelectionHighlight", "Game/CollisionHighlight", "Game/HouseFenceBuilder", "Game/VersionChanges",
                "Game/Group", "Game/Players", "Game/Store", "Game/BannerRouter", "Game/SoundManager", "Game/CitizenSpawner",
                "Game/ClickerManager", "Game/ToolsDropper", "Game/TouristSpawner", "Game/BuyableClickersManager",
            } },
        };

        public static int Main(string[] args) {
            Boot();
            Watch(Console.Out);
            string line;
            while ((line = Console.ReadLine()) != null) {
                if (!Run(line, Console.Out))
                    return 0;
            }
            Engine.Quit();
            return 0;
        }

        /// <summary>Starts the engine on the repository's assets, registers the scenes and loads the boot scene.</summary>
        public static void Boot() {
            // The assets name the game's classes; the engine finds types among the loaded assemblies.
            System.Reflection.Assembly.Load("Game");
            Engine.Start(FindAssets());
            foreach (var scene in Scenes) {
                var prefabs = scene.Value;
                Engine.RegisterScene(scene.Key, () => {
                    foreach (var path in prefabs)
                        Build(path);
                });
            }
            SceneManager.LoadScene(BootScene);
            Engine.Frame();
        }

        /// <summary>Makes one root object of a scene from its prefab; the copy keeps the prefab's name.</summary>
        static void Build(string path) {
            var prefab = Resources.Load<GameObject>(path);
            if (prefab == null) {
                Console.Error.WriteLine("no prefab " + path);
                return;
            }
            var go = UnityEngine.Object.Instantiate(prefab);
            go.name = prefab.name;
        }

        static string FindAssets() {
            foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory }) {
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent) {
                    var assets = Path.Combine(dir.FullName, "Assets", "Resources");
                    if (Directory.Exists(assets))
                        return assets;
                }
            }
            throw new DirectoryNotFoundException("Assets/Resources not found above " + Directory.GetCurrentDirectory());
        }

        /// <summary>Runs one command line; false once the game has quit.</summary>
        public static bool Run(string line, TextWriter output) {
            var words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return true;
            var arg = words.Length > 1 ? words[1].Trim() : "";
            switch (words[0]) {
                case "frames":
                    for (int n = int.Parse(arg, CultureInfo.InvariantCulture); n > 0; n--)
                        if (!Frame(output))
                            break;
                    break;
                case "wait":
                    var end = Time.realtimeSinceStartup + float.Parse(arg, CultureInfo.InvariantCulture) - 1e-4f;
                    while (Time.realtimeSinceStartup < end)
                        if (!Frame(output))
                            break;
                    break;
                case "click":
                    Click(arg, output);
                    break;
                case "tap":
                    var xz = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (xz.Length == 2 && float.TryParse(xz[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
                        && float.TryParse(xz[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var z)) {
                        Tap(new Vector3(x, 0, z), output);
                        break;
                    }
                    // "tap PATH": a tap on the map where the object at PATH stands (a walker, a vehicle).
                    var target = Find(arg);
                    if (target == null || !target.activeInHierarchy)
                        output.WriteLine("no active object " + arg);
                    else
                        Tap(target.transform.position, output);
                    break;
                case "drag":
                    var d = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (d.Length >= 3 && float.TryParse(d[0], NumberStyles.Float, CultureInfo.InvariantCulture, out _)) {
                        var points = new List<Vector3>();
                        int n = 0;
                        for (; n + 1 < d.Length && float.TryParse(d[n + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out _); n += 2)
                            points.Add(Point(d[n], d[n + 1]));
                        DragMap(points, n < d.Length ? string.Join(" ", d, n, d.Length - n) : null, output);
                    }
                    else
                        DragUI(d, output);
                    break;
                case "longpress":
                    var lp = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    LongPress(Point(lp[0], lp[1]), lp.Length > 2 ? Number(lp[2]) : 1.5f, output);
                    break;
                case "type":
                    var t = arg.Split(new[] { ' ' }, 2);
                    var field = Find(t[0]);
                    var input = field != null && field.activeInHierarchy ? field.GetComponent<UnityEngine.UI.InputField>() : null;
                    if (input == null)
                        output.WriteLine("no active input field " + t[0]);
                    else
                        input.text = t.Length > 1 ? t[1] : "";
                    break;
                case "show":
                    Show(arg, output);
                    break;
                case "message":
                    var parts = arg.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                    Message(parts[0], parts.Length > 1 ? parts[1] : "", parts.Length > 2 ? parts[2] : null, output);
                    break;
                case "pause":
                case "resume":
                    Engine.Pause(words[0] == "pause");
                    break;
                case "quit":
                    Engine.Quit();
                    return false;
                default:
                    output.WriteLine("unknown command: " + words[0]);
                    break;
            }
            return true;
        }

        /// <summary>A UI object gets pointer down, up and click, then a frame runs. "PATH X Z": the click lands
        /// on the object at the screen point of world point X,Z (a full-screen backdrop over the map).</summary>
        static void Click(string path, TextWriter output) {
            var position = Vector2.zero;
            var words = path.Split(' ');
            if (words.Length > 2 && float.TryParse(words[words.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out var z)
                && float.TryParse(words[words.Length - 2], NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
                && Camera.main != null) {
                position = Camera.main.WorldToScreenPoint(new Vector3(x, 0, z));
                path = string.Join(" ", words, 0, words.Length - 2);
            }
            var go = Find(path);
            if (go == null || !go.activeInHierarchy) {
                output.WriteLine("no active object " + path);
                return;
            }
            var data = new PointerEventData(EventSystem.current) { position = position, pressPosition = position };
            ExecuteEvents.Execute(go, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(go, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(go, data, ExecuteEvents.pointerClickHandler);
            Frame(output);
        }

        /// <summary>A message from the web page hosting the game (the page's SendMessage(object, method, value)): the
        /// active object of that name gets the call of that method, with the value as its one string argument if the
        /// method takes one, on each of its scripts; then a frame runs.</summary>
        static void Message(string objectName, string method, string value, TextWriter output) {
            var go = GameObject.Find(objectName);
            if (go == null) {
                output.WriteLine("no active object " + objectName);
                return;
            }
            var received = false;
            foreach (var script in go.GetComponents<MonoBehaviour>()) {
                const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance |
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
                for (var type = script.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType) {
                    var call = type.GetMethod(method, flags, null, new[] { typeof(string) }, null);
                    var args = new object[] { value };
                    if (call == null) {
                        call = type.GetMethod(method, flags, null, Type.EmptyTypes, null);
                        args = null;
                    }
                    if (call == null)
                        continue;
                    call.Invoke(script, args);
                    received = true;
                    break;
                }
            }
            if (!received)
                output.WriteLine("no receiver " + method + " on " + objectName);
            Frame(output);
        }

        /// <summary>A tap on the map: the finger goes down on the screen point of the world point and up again,
        /// so the game's own input code reads it through Input and the camera.</summary>
        static void Tap(Vector3 world, TextWriter output) {
            if (Camera.main == null) {
                output.WriteLine("no camera");
                return;
            }
            var screen = Camera.main.WorldToScreenPoint(world);
            Input.SetMouse(screen, true);
            Frame(output);
            Input.SetMouse(screen, false);
            Frame(output);
        }

        static float Number(string s) {
            return float.Parse(s, CultureInfo.InvariantCulture);
        }

        static Vector3 Point(string x, string z) {
            return new Vector3(Number(x), 0, Number(z));
        }

        /// <summary>A UI object's point on the screen: its anchored positions up the UI tree, from the screen's
        /// centre.</summary>
        static Vector2 ScreenPoint(GameObject go) {
            var p = new Vector2(Screen.width / 2f, Screen.height / 2f);
            for (var t = go.transform; t != null; t = t.parent)
                if (t is RectTransform r && t.parent != null)
                    p += r.anchoredPosition;
            return p;
        }

        /// <summary>A drag out of the UI: "PATH X Z [X Z ...]" onto the map: the finger goes down on the UI object
        /// (pointer down, begin drag), moves to the screen point of the first world point and stays there ten frames (a
        /// drag event a frame; Input follows, so the game's code that looks under the finger sees the map there), then
        /// sweeps on to each further point over ten frames, and is lifted (end drag, up). "PATH TOPATH": onto another
        /// UI object, which the finger enters before it is lifted.</summary>
        static void DragUI(string[] d, TextWriter output) {
            // Trailing numbers are the world points; what goes before them is the PATH (names may hold spaces, "Recipe
            // 1"). With no numbers the line is "PATH TOPATH", split where both sides name active objects.
            int first = d.Length;
            while (first > 0 && float.TryParse(d[first - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                first--;
            if ((d.Length - first) % 2 == 1)
                first++;
            GameObject go = null, onto = null;
            var points = new List<Vector3>();
            if (first == d.Length) {
                for (int split = 1; split < d.Length && onto == null; split++) {
                    go = Find(string.Join(" ", d, 0, split));
                    onto = Find(string.Join(" ", d, split, d.Length - split));
                    if (go == null || !go.activeInHierarchy || onto == null || !onto.activeInHierarchy)
                        onto = null;
                }
                if (onto == null) {
                    output.WriteLine("drag PATH X Z [X Z ...] | drag PATH TOPATH | drag X1 Z1 X2 Z2 [X Z ...] | drag X Z [X Z ...] PATH");
                    return;
                }
            } else {
                var path = string.Join(" ", d, 0, first);
                go = Find(path);
                if (go == null || !go.activeInHierarchy) {
                    output.WriteLine("no active object " + path);
                    return;
                }
                if (Camera.main == null) {
                    output.WriteLine("no camera");
                    return;
                }
                for (int i = first; i + 1 < d.Length; i += 2)
                    points.Add(Point(d[i], d[i + 1]));
            }
            var from = ScreenPoint(go);
            var data = new PointerEventData(EventSystem.current) { position = from, pressPosition = from };
            Input.SetMouse(from, true);
            ExecuteEvents.Execute(go, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(go, data, ExecuteEvents.beginDragHandler);
            Frame(output);
            Vector2 to = from;
            if (onto != null) {
                to = ScreenPoint(onto);
                for (int i = 1; i <= 10; i++) {
                    data.position = Vector2.Lerp(from, to, i / 10f);
                    Input.SetMouse(data.position, true);
                    if (i == 10)
                        ExecuteEvents.Execute(onto, data, ExecuteEvents.pointerEnterHandler);
                    ExecuteEvents.Execute(go, data, ExecuteEvents.dragHandler);
                    Frame(output);
                }
            }
            for (int p = 0; p < points.Count; p++) {
                for (int i = 1; i <= 10; i++) {
                    // The finger is at the first point from the first move on, for ten frames, then sweeps from point
                    // to point; the camera may move meanwhile, so the points' screen points are taken anew.
                    to = Camera.main.WorldToScreenPoint(p == 0 ? points[0] : Vector3.Lerp(points[p - 1], points[p], i / 10f));
                    data.position = to;
                    Input.SetMouse(to, true);
                    ExecuteEvents.Execute(go, data, ExecuteEvents.dragHandler);
                    Frame(output);
                }
            }
            Input.SetMouse(to, false);
            ExecuteEvents.Execute(go, data, ExecuteEvents.endDragHandler);
            ExecuteEvents.Execute(go, data, ExecuteEvents.pointerUpHandler);
            Frame(output);
        }

        /// <summary>The finger goes down on the map at the first world point, moves over ten frames to each further
        /// one in turn (and last to a UI object, which the finger then enters) and is lifted there.</summary>
        static void DragMap(List<Vector3> points, string toPath, TextWriter output) {
            if (Camera.main == null) {
                output.WriteLine("no camera");
                return;
            }
            GameObject target = null;
            if (toPath != null) {
                target = Find(toPath);
                if (target == null || !target.activeInHierarchy) {
                    output.WriteLine("no active object " + toPath);
                    return;
                }
            }
            var b = Camera.main.WorldToScreenPoint(points[0]);
            Input.SetMouse(b, true);
            Frame(output);
            for (int p = 1; p < points.Count || (p == points.Count && target != null); p++) {
                var a = b;
                b = p < points.Count ? Camera.main.WorldToScreenPoint(points[p]) : (Vector3)ScreenPoint(target);
                for (int i = 1; i <= 10; i++) {
                    Input.SetMouse(Vector3.Lerp(a, b, i / 10f), true);
                    Frame(output);
                }
            }
            if (target != null) {
                ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current) { position = b }, ExecuteEvents.pointerEnterHandler);
                Frame(output);
            }
            Input.SetMouse(b, false);
            Frame(output);
        }

        /// <summary>The finger rests on the map at a world point for that many seconds, then is lifted.</summary>
        static void LongPress(Vector3 world, float seconds, TextWriter output) {
            if (Camera.main == null) {
                output.WriteLine("no camera");
                return;
            }
            var screen = Camera.main.WorldToScreenPoint(world);
            Input.SetMouse(screen, true);
            var end = Time.realtimeSinceStartup + seconds;
            do {
                if (!Frame(output))
                    return;
            } while (Time.realtimeSinceStartup < end);
            Input.SetMouse(screen, false);
            Frame(output);
        }

        /// <summary>Runs one frame and tells what changed on the screen; false once the game has quit (time stands).</summary>
        static bool Frame(TextWriter output) {
            var before = Time.realtimeSinceStartup;
            Engine.Frame();
            Watch(output);
            return Time.realtimeSinceStartup > before;
        }

        /// <summary>What the screen showed after the last frame: each active object's text and bar, by object.</summary>
        static readonly Dictionary<GameObject, (string name, bool root, string text, float bar)> screen =
            new Dictionary<GameObject, (string, bool, string, float)>();

        /// <summary>Prints what the screen shows anew since the last look: root objects that came or went
        /// ("scene: +A -B"), then one line an object: a text that appeared or changed ("PATH: text"), and a bar that
        /// moved ("PATH: bar N%": a UI object's width within its parent's times its image's fill, as a loading bar
        /// grows).</summary>
        public static void Watch(TextWriter output) {
            var now = new List<GameObject>(Engine.Roots).FindAll(r => r.activeInHierarchy);
            var roots = new StringBuilder();
            foreach (var root in now)
                if (!screen.ContainsKey(root))
                    roots.Append(" +").Append(root.name);
            foreach (var seen in screen)
                if (seen.Value.root && !now.Contains(seen.Key))
                    roots.Append(" -").Append(seen.Value.name);
            if (roots.Length > 0)
                output.WriteLine("scene:" + roots);
            var alive = new HashSet<GameObject>();
            foreach (var root in now)
                Watch(root, root.name, alive, output);
            foreach (var gone in new List<GameObject>(screen.Keys))
                if (!alive.Contains(gone))
                    screen.Remove(gone);
        }

        static void Watch(GameObject go, string path, HashSet<GameObject> alive, TextWriter output) {
            if (!go.activeInHierarchy)
                return;
            alive.Add(go);
            var text = ShownText(go);
            var bar = Bar(go);
            if (screen.TryGetValue(go, out var was)) {
                if (text != was.text && text != null)
                    output.WriteLine(path + ": " + text);
                if (bar >= 0 && was.bar >= 0 && Math.Abs(bar - was.bar) >= 0.005f)
                    output.WriteLine(path + ": bar " + Math.Round(bar * 100) + "%");
            } else if (!string.IsNullOrEmpty(text)) {
                output.WriteLine(path + ": " + text);
            }
            screen[go] = (go.name, go.transform.parent == null, text, bar);
            foreach (Transform child in go.transform)
                Watch(child.gameObject, path + "/" + child.gameObject.name, alive, output);
        }

        static string ShownText(GameObject go) {
            var text = go.GetComponent<UnityEngine.UI.Text>();
            if (text != null && text.enabled)
                return text.text;
            var mesh = go.GetComponent<TextMesh>();
            return mesh != null ? mesh.text : null;
        }

        /// <summary>How much of its parent's width a UI object fills (times its image's fill), or -1 outside a UI parent.</summary>
        static float Bar(GameObject go) {
            var rect = go.transform as RectTransform;
            var parent = go.transform.parent as RectTransform;
            if (rect == null || parent == null || parent.sizeDelta.x <= 0f)
                return -1f;
            var image = go.GetComponent<UnityEngine.UI.Image>();
            return rect.sizeDelta.x / parent.sizeDelta.x * (image != null ? image.fillAmount : 1f);
        }

        /// <summary>The object at a path of names from a root, as Engine.Find; a name "NAME#N" is the N-th (from 0) of the
        /// objects of that name under one parent, as `show` numbers them.</summary>
        public static GameObject Find(string path) {
            if (path.IndexOf('#') < 0)
                return Engine.Find(path);
            GameObject at = null;
            foreach (var part in path.Split('/')) {
                var hash = part.LastIndexOf('#');
                int n = 0;
                var name = part;
                if (hash > 0 && int.TryParse(part.Substring(hash + 1), out n))
                    name = part.Substring(0, hash);
                var next = new List<GameObject>();
                if (at == null) {
                    foreach (var root in Engine.Roots)
                        if (root.name == name)
                            next.Add(root);
                } else {
                    foreach (Transform child in at.transform)
                        if (child.gameObject.name == name)
                            next.Add(child.gameObject);
                }
                if (n >= next.Count)
                    return null;
                at = next[n];
            }
            return at;
        }

        /// <summary>How many objects of the same name come before this one under its parent.</summary>
        static int SameNamed(GameObject go) {
            int n = 0;
            var parent = go.transform.parent;
            if (parent == null)
                return 0;
            foreach (Transform child in parent) {
                if (child.gameObject == go)
                    return n;
                if (child.gameObject.name == go.name)
                    n++;
            }
            return n;
        }

        /// <summary>Prints the active objects under a path, one a line, indented by depth, with their texts.</summary>
        public static void Show(string path, TextWriter output) {
            if (string.IsNullOrEmpty(path)) {
                foreach (var root in Engine.Roots)
                    Show(root, 0, output);
                return;
            }
            var go = Find(path);
            if (go == null)
                output.WriteLine("no object " + path);
            else
                Show(go, 0, output);
        }

        static void Show(GameObject go, int depth, TextWriter output) {
            if (!go.activeInHierarchy)
                return;
            var line = new StringBuilder().Append(' ', depth * 2).Append(go.name);
            var twin = SameNamed(go);
            if (twin > 0)
                line.Append('#').Append(twin);
            var text = go.GetComponent<UnityEngine.UI.Text>();
            if (text != null && text.enabled)
                line.Append(": ").Append(text.text);
            var mesh = go.GetComponent<TextMesh>();
            if (mesh != null)
                line.Append(": ").Append(mesh.text);
            output.WriteLine(line.ToString());
            foreach (Transform child in go.transform)
                Show(child.gameObject, depth + 1, output);
        }
    }
}
