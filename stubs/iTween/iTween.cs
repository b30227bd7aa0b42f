// Stand-in for iTween (the Pixelplacement tweening library): MoveTo along a "path" of points over "time" seconds
// of the engine's time, with "easetype" "linear", calling "oncomplete" by SendMessage on the moved object at the
// end; Hash builds the argument table; PreparePath and Interp are the Catmull-Rom path helpers the tween uses.
// Only the arguments the game passes are read: path (Vector3[] or Transform[]), time, easetype, oncomplete.
// "looktime" is accepted and, as in iTween without "orienttopath" or "looktarget", turns nothing.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour {
    Vector3[] points;
    float time;
    float elapsed;
    string oncomplete;

    /// <summary>The argument table from name/value pairs: Hash("time", 2f, "oncomplete", "Done").</summary>
    public static Hashtable Hash(params object[] args) {
        var table = new Hashtable(args.Length / 2);
        if (args.Length % 2 != 0)
            throw new ArgumentException("iTween.Hash needs name/value pairs");
        for (var i = 0; i < args.Length; i += 2)
            table[args[i]] = args[i + 1];
        return table;
    }

    /// <summary>Moves target along args["path"] in args["time"] seconds (1 by default). A move already running on
    /// the target is replaced.</summary>
    public static void MoveTo(GameObject target, Hashtable args) {
        var path = ReadPath(args["path"]);
        if (path == null)
            throw new ArgumentException("iTween.MoveTo: no \"path\" given");
        if (args.ContainsKey("easetype") && !"linear".Equals(args["easetype"]))
            throw new NotSupportedException("iTween.MoveTo: easetype " + args["easetype"]);

        foreach (var running in target.GetComponents<iTween>()) {
            running.enabled = false;
            Destroy(running);
        }
        var tween = target.AddComponent<iTween>();
        tween.points = PreparePath(path);
        tween.time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
        tween.oncomplete = args["oncomplete"] as string;
    }

    static Vector3[] ReadPath(object path) {
        var vectors = path as Vector3[];
        if (vectors != null)
            return vectors;
        var transforms = path as Transform[];
        if (transforms == null)
            return null;
        vectors = new Vector3[transforms.Length];
        for (var i = 0; i < transforms.Length; i++)
            vectors[i] = transforms[i].position;
        return vectors;
    }

    void Update() {
        elapsed += Time.deltaTime;
        var done = time <= 0f || elapsed >= time;
        transform.position = Interp(points, done ? 1f : elapsed / time);
        if (!done)
            return;
        enabled = false;
        Destroy(this);
        if (!string.IsNullOrEmpty(oncomplete))
            gameObject.SendMessage(oncomplete, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>The path with one control point added before the first point and one after the last, each the
    /// mirror of its neighbour, so that Interp passes through every given point.</summary>
    public static Vector3[] PreparePath(Vector3[] path) {
        var result = new Vector3[path.Length + 2];
        Array.Copy(path, 0, result, 1, path.Length);
        if (path.Length == 0)
            return result;
        var last = path.Length - 1;
        result[0] = path[0] + (path[0] - path[Math.Min(1, last)]);
        result[result.Length - 1] = path[last] + (path[last] - path[Math.Max(last - 1, 0)]);
        return result;
    }

    /// <summary>The point at t (0..1) on the Catmull-Rom curve through pts[1]..pts[n-2], the sections between
    /// consecutive points taking equal shares of t.</summary>
    public static Vector3 Interp(Vector3[] pts, float t) {
        var sections = pts.Length - 3;
        if (sections < 1)
            return pts.Length > 1 ? pts[1] : pts[0];
        t = Mathf.Clamp01(t);
        var section = Math.Min((int)(t * sections), sections - 1);
        var u = t * sections - section;
        var a = pts[section];
        var b = pts[section + 1];
        var c = pts[section + 2];
        var d = pts[section + 3];
        return 0.5f * ((-a + 3f * b - 3f * c + d) * (u * u * u)
                       + (2f * a - 5f * b + 4f * c - d) * (u * u)
                       + (-a + c) * u
                       + 2f * b);
    }
}
