using System;
using System.Collections;
using Mimenia.SDK.Tools;
using UnityEngine;

/// <summary>
/// Something that travels a BezierPath to its station and away again (the port's ship, the order
/// board's griffin, sleds, scenery boats and planes). Summon brings it along the path to the
/// station, where it is available and reports its return; Send takes it back along the path,
/// and with a ReturnTime set it comes again by itself at that time; without one it turns back
/// at once.
/// </summary>
public class Vehicle : ClickerObjectBase {
    public delegate void EventHandler();

    /// <summary>
    /// Raised each time the vehicle reaches its station.
    /// </summary>
    public event Action onReturn;

    public BezierPath path;
    /// <summary>
    /// Travel speed in units a second.
    /// </summary>
    public float speed = 3f;

    /// <summary>
    /// At the station and free for a new trip.
    /// </summary>
    [NonSerialized] public bool available;
    /// <summary>
    /// On the way away from the station.
    /// </summary>
    [NonSerialized] public bool IsGoingBack;
    /// <summary>
    /// Travelling the path from its end to its start.
    /// </summary>
    [NonSerialized] public bool IsPathReversed;
    /// <summary>
    /// Clocks time at which a sent vehicle comes back by itself; zero or below for at once.
    /// </summary>
    [NonSerialized] public long ReturnTime = -1;

    protected Collider collider;

    private Transform[] travelNodes;
    private EventHandler returnHandler;

    /// <summary>
    /// Can be used at all; vehicles waiting for a level or a repair say no.
    /// </summary>
    public virtual bool unlocked {
        get { return true; }
    }

    protected virtual void Awake() {
        collider = GetComponent<Collider>();
    }

    protected virtual void Start() {
    }

    protected virtual void OnDisable() {
    }

    #region Trips

    /// <summary>
    /// Brings the vehicle along the path to its station; _onReturn runs on arrival.
    /// </summary>
    public void Summon(EventHandler _onReturn = null) {
        if (_onReturn != null) {
            returnHandler += _onReturn;
        }
        StopCoroutine("ReturnTimeRoutine");
        IsGoingBack = false;
        IsPathReversed = false;
        if (path == null || path.count == 0) {
            available = true;
            OnReturn();
            return;
        }
        Set(path.nodes);
    }

    /// <summary>
    /// Sends the vehicle away along the path, from the station to its start.
    /// </summary>
    public void Send() {
        available = false;
        IsGoingBack = true;
        IsPathReversed = true;
        if (path == null || path.count == 0) {
            PathDone();
            return;
        }
        Set(path.reverseNodes);
    }

    /// <summary>
    /// Starts travelling the nodes, from the first.
    /// </summary>
    protected void Set(Transform[] _path) {
        travelNodes = _path;
        StopCoroutine("StartPathRoutine");
        if (gameObject.activeInHierarchy) {
            StartCoroutine("StartPathRoutine");
        }
    }

    /// <summary>
    /// Tells the listeners the vehicle is back at its station.
    /// </summary>
    protected void OnReturn() {
        var handler = returnHandler;
        returnHandler = null;
        onReturn.Execute();
        if (handler != null) {
            handler();
        }
    }

    private IEnumerator StartPathRoutine() {
        var nodes = travelNodes;
        if (nodes == null || nodes.Length == 0) {
            yield break;
        }
        yield return StartCoroutine(StartPathPrepareRoutine(nodes));

        PathBegin();
        Transform trans = transform;
        trans.position = nodes[0].position;
        for (int i = 1; i < nodes.Length; i++) {
            Vector3 from = nodes[i - 1].position;
            Vector3 to = nodes[i].position;
            float length = Vector3.Distance(from, to);
            float travelled = 0f;
            while (travelled < length) {
                travelled = Mathf.Min(length, travelled + Mathf.Max(0.01f, speed) * Time.deltaTime);
                Vector3 previous = trans.position;
                Vector3 current = Vector3.Lerp(from, to, length <= 0f ? 1f : travelled / length);
                Quaternion rotation = travelled < length ? nodes[i - 1].rotation : nodes[i].rotation;
                trans.position = current;
                OnMove(trans, previous, current, rotation);
                yield return null;
            }
        }
        PathDone();
    }

    private IEnumerator ReturnTimeRoutine() {
        var wait = new WaitForSeconds(1f);
        while (ReturnTime > 0 && Clocks.time < ReturnTime) {
            yield return wait;
        }
        if (ReturnTime > 0) {
            ReturnTime = -1;
            Summon();
        }
    }

    #endregion

    #region Overridables

    /// <summary>
    /// Runs before the vehicle starts moving along the nodes (a take-off animation).
    /// </summary>
    protected virtual IEnumerator StartPathPrepareRoutine(Transform[] _path) {
        yield break;
    }

    protected virtual void PathBegin() {
        available = false;
    }

    /// <summary>
    /// At the end of a trip: at the station the vehicle is available and reports its return;
    /// away from it, it waits for its ReturnTime if one is set, else it turns back at once.
    /// </summary>
    protected virtual void PathDone() {
        if (!IsGoingBack) {
            available = true;
            OnReturn();
            return;
        }
        IsGoingBack = false;
        IsPathReversed = false;
        if (ReturnTime <= 0) {
            Summon();
        }
        else if (gameObject.activeInHierarchy) {
            StartCoroutine("ReturnTimeRoutine");
        }
    }

    /// <summary>
    /// Each step of a trip; turns the vehicle along its way unless UseOrientPath says no.
    /// </summary>
    protected virtual void OnMove(Transform _trans, Vector3 _positionPrevious, Vector3 _positionCurrent, Quaternion _nodeRotation) {
        if (!UseOrientPath()) {
            return;
        }
        Vector3 direction = _positionCurrent - _positionPrevious;
        if (direction.sqrMagnitude > 0.000001f) {
            _trans.rotation = Quaternion.LookRotation(direction, Vector3.up);
        }
    }

    protected virtual bool UseOrientPath() {
        return true;
    }

    /// <summary>
    /// Leaning into turns while moving.
    /// </summary>
    protected bool IsTilting { get; private set; }

    /// <summary>
    /// Bobbing while standing.
    /// </summary>
    protected bool IsWiggling { get; private set; }

    protected void ToggleTilt(bool _isOn) {
        IsTilting = _isOn;
    }

    protected void ToggleWiggle(bool _isOn) {
        IsWiggling = _isOn;
    }

    #endregion
}
