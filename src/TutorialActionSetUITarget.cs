/*
 * Marks UI objects as stage targets by storing their scene hierarchy paths, such as
 * "Canvas/Panel/Button", instead of object references. The Data property resolves these paths
 * lazily against the root objects of the active scene and caches the result. Setting Data rebuilds
 * the paths. A scene change or disabling the component clears the cache, so the next read resolves
 * the paths again.
 */
using System.Collections.Generic;
using Mimenia.SDK.Tutorial;
using UnityEngine;
using UnityEngine.SceneManagement;

[ExecuteInEditMode]
public class TutorialActionSetUITarget : TutorialAction
{
    public const string Name = "Targets/UISelect";
    public const string Description = "Указывает элемент интерфейса в качетсве цели.";

    private bool isInitialized;

    [SerializeField]
    private string[] objectPath = new string[1];
    /// <summary>
    /// Cache of resolved objects; valid only while isInitialized is true.
    /// </summary>
    private List<GameObject> data = new List<GameObject>();

    public List<GameObject> Data
    {
        get
        {
            if (!isInitialized)
            {
                data.Clear();
                foreach (var s in objectPath)
                {
                    // A path that cannot be resolved adds a null entry, so indexes stay aligned
                    // with objectPath.
                    data.Add(FindObjectAtPath(s));
                }
                isInitialized = true;
            }
            return data;
        }
        set
        {
            data = value;
            objectPath = new string[data.Count];
            for (var i = data.Count - 1; i >= 0; i--)
            {
                // A null object is stored as an empty path.
                objectPath[i] = data[i] != null ? GetPath(data[i].transform) : string.Empty;
            }
        }
    }

    /// <summary>
    /// Reassigning the current list runs the setter, so objectPath is rebuilt from objects added or
    /// changed directly in the list.
    /// </summary>
    public void UpdateSerialization()
    {
        Data = data;
    }

    /// <summary>
    /// Joins the names from the root down. A button under Panel under Canvas gives
    /// "Canvas/Panel/Button".
    /// </summary>
    private static string GetPath(Transform _current)
    {
        if (_current.parent == null)
            return _current.name;
        return GetPath(_current.parent) + "/" + _current.name;
    }

    private static GameObject FindObjectAtPath(string _path)
    {
        if (_path == null)
        {
            return null;
        }
        var split = _path.Split('/');
        if (split.Length == 0)
        {
            return null;
        }
        return GetObjectAtPath(SceneManager.GetActiveScene().GetRootGameObjects(), split, 0);
    }

    /// <summary>
    /// At each depth it descends only into the first object with a matching name. A same-named
    /// sibling later in the list is not searched, and no match returns null.
    /// </summary>
    private static GameObject GetObjectAtPath(GameObject[] _objectList, string[] _pathParts, int _depth)
    {
        var name = _pathParts[_depth];
        var isLastPart = _depth >= _pathParts.Length - 1;
        for (var i = 0; i < _objectList.Length; i++)
        {
            var gameObject1                               = _objectList[i];
            if (gameObject1.name == name)
            {
                if (isLastPart)
                {
                    return gameObject1;
                }
                var transform = gameObject1.transform;
                var temp      = new GameObject[transform.childCount];
                for (var j = transform.childCount - 1; j >= 0; j--)
                {
                    temp[j] = transform.GetChild(j).gameObject;
                }
                return GetObjectAtPath(temp, _pathParts, _depth + 1);
            }
        }

        return null;
    }

    protected override void Begin()
    {
        Owner.UITargets.Clear();
        // Resolves the paths on first use. Unresolved entries are added as null targets.
        Owner.UITargets.AddRange(Data);
        GameCamera.UpdateRestrictions();
        Complete();
    }

    void OnEnable()
    {
        SceneManager.activeSceneChanged += ClearData;
    }

    void ClearData(Scene _arg0, Scene _scene)
    {
        data.Clear();
        isInitialized = false;
    }

    void OnDisable()
    {
        SceneManager.activeSceneChanged -= ClearData;
        data.Clear();
        isInitialized = false;
    }
}
