using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The map camera and the finger on the map. It looks down at a focus point on the ground (y = 0)
/// from a fixed angle and distance, zooms through the orthographic size, and turns the pointer
/// (Input's mouse) into taps, long presses, object drags and scrolling. What the finger may do is
/// limited by owners through Block and Allow (tutorials, cutscenes, windows).
/// </summary>
public class GameCamera : MonoBehaviour {
    #region Types

    [Flags]
    public enum Restrictions {
        None = 0,
        Move = 1,
        Zoom = 2,
        Clicks = 4,
        UI = 8,
        /// <summary>
        /// Looking around: moving and zooming.
        /// </summary>
        TutorialRestrictions = Move | Zoom,
        Everything = Move | Zoom | Clicks | UI,
    }

    /// <summary>
    /// Named zooms, from the closest to the farthest.
    /// </summary>
    public enum ZoomLevel {
        Closest,
        CLOSE,
        Near,
        LEVEL_1,
        FarmUI,
        Medium,
        Normal,
        Min,
    }

    public delegate void TryObjectDragHandler(ref Transform _draggedObject);

    private class Allowance {
        public Restrictions Permissions;
        public IList<EntityBase> Targets;
        public EntityBase Target;
        public IList<GameObject> UITargets;
    }

    #endregion

    #region Static

    public static GameCamera instance;

    /// <summary>
    /// Tap on the ground with nothing clickable under the finger.
    /// </summary>
    public static event Action OnEmptyClick;
    /// <summary>
    /// Every tap on the map, with the transform tapped (null for the ground).
    /// </summary>
    public static event Action<Transform> OnClick;
    /// <summary>
    /// Lets a tapped transform be swapped for another before it is handled; the flag tells a long
    /// press from a tap.
    /// </summary>
    public static event Func<Transform, bool, Transform> OnClickEntity;
    /// <summary>
    /// The finger started to scroll the map.
    /// </summary>
    public static event Action OnScrollBegin;

    /// <summary>
    /// The transforms the camera is following now.
    /// </summary>
    public static readonly List<Transform> CurrentZoomTargets = new List<Transform>();

    private static readonly object anonymousOwner = new object();
    private static readonly Dictionary<object, Restrictions> blocks = new Dictionary<object, Restrictions>();
    private static readonly Dictionary<object, Allowance> allowances = new Dictionary<object, Allowance>();
    private static Restrictions restrictions = Restrictions.None;

    public static Camera CameraActive {
        get { return instance != null && instance.camera != null ? instance.camera : Camera.main; }
    }

    #endregion

    #region Settings

    public Camera camera;
    /// <summary>
    /// Orthographic size at zoom 1.
    /// </summary>
    public float BaseSize = 10f;
    public float MinZoom = 0.3f;
    public float MaxZoom = 1.5f;
    /// <summary>
    /// Distance from the camera to its focus point, along its view direction.
    /// </summary>
    public float Distance = 50f;
    /// <summary>
    /// Seconds a press must be held to become a long press.
    /// </summary>
    public float LongPressTime = 1f;
    /// <summary>
    /// Pixels the finger must travel before a press becomes a drag.
    /// </summary>
    public float DragThreshold = 10f;
    /// <summary>
    /// Seconds a zoom change takes when animated.
    /// </summary>
    public float ZoomTime = 0.3f;

    #endregion

    #region Handlers set by the map

    public Action preClick;
    public Action onDragEnd;
    /// <summary>
    /// Raised each time a dragged map object moves into another cell.
    /// </summary>
    public Func<bool> onDragCellProgress;
    /// <summary>
    /// Asked while the finger drags: a handler that takes the drag sets the transform; with none
    /// set the map scrolls.
    /// </summary>
    public TryObjectDragHandler onTryObjectDrag;
    public Action<Transform> onLongPressStart;
    public Action<Transform, float> onLongPressCharging;
    public Action onLongPressBreak;
    public Action onEmptySpaceClick;
    public Action onScroll;

    #endregion

    #region State

    public float zoom { get; private set; }

    private Vector3 focus;
    private Transform follow;

    private Vector3 moveFrom;
    private Vector3 moveTo;
    private float moveTime;
    private float moveDuration = -1f;
    private Action moveDone;

    private float zoomFrom;
    private float zoomTo;
    private float zoomTimer = -1f;

    private float shakeStrength;
    private float shakeTime;
    private float shakeDuration;
    private bool shakeFade;

    private bool pressed;
    private Vector3 pressPosition;
    private float pressTime;
    private Transform pressTarget;
    private Transform longPressTarget;
    private bool longPressDone;
    private bool dragging;
    private bool scrolling;
    private Transform draggedObject;
    private MapObject draggedMapObject;
    private Vector3 dragOffset;
    private Vector3 lastDragCell;
    private Vector3 scrollAnchor;

    #endregion

    #region Lifecycle

    private void Awake() {
        instance = this;
        if (camera == null) {
            camera = GetComponentInChildren<Camera>();
        }
        if (camera == null) {
            camera = Camera.main;
        }

        // The focus is where the view direction meets the ground.
        Vector3 forward = transform.forward;
        if (Mathf.Abs(forward.y) > 0.0001f) {
            float t = -transform.position.y / forward.y;
            if (t > 0f) {
                Distance = t;
            }
        }
        focus = Ground(transform.position + forward * Distance);

        zoom = zoomTo = 1f;
        Apply(0f);
        UpdateRestrictions();
    }

    private void OnEnable() {
        GraphicRaycasterEx.OnRaycast += FilterUIRaycast;
    }

    private void OnDisable() {
        GraphicRaycasterEx.OnRaycast -= FilterUIRaycast;
    }

    private void Update() {
        if (camera == null) {
            return;
        }
        if (Input.GetMouseButtonDown(0)) {
            // A finger that goes down on the UI (a recipe dragged out of a window) is not on the map.
            if (EventSystem.current == null || !EventSystem.current.IsPointerOverGameObject()) PressBegin();
        }
        else if (pressed && Input.GetMouseButton(0)) {
            PressHold();
        }
        if (pressed && (Input.GetMouseButtonUp(0) || !Input.GetMouseButton(0))) {
            PressEnd();
        }
    }

    private void LateUpdate() {
        float delta = Time.deltaTime;

        if (follow != null) {
            focus = Ground(follow.position);
        }
        else if (moveDuration >= 0f) {
            moveTime += delta;
            float k = moveDuration <= 0f ? 1f : Mathf.Clamp01(moveTime / moveDuration);
            focus = Vector3.Lerp(moveFrom, moveTo, k);
            if (k >= 1f) {
                moveDuration = -1f;
                Action done = moveDone;
                moveDone = null;
                done.Execute();
            }
        }

        if (zoomTimer >= 0f) {
            zoomTimer += delta;
            float k = ZoomTime <= 0f ? 1f : Mathf.Clamp01(zoomTimer / ZoomTime);
            zoom = Mathf.Lerp(zoomFrom, zoomTo, k);
            if (k >= 1f) {
                zoomTimer = -1f;
            }
        }

        Apply(delta);
    }

    #endregion

    #region Camera placement

    /// <summary>
    /// The ground point (y = 0) seen at the centre of the screen.
    /// </summary>
    public Vector3 GetPivot() {
        return focus;
    }

    /// <summary>
    /// From an object's position to the middle of its body, half its height up.
    /// </summary>
    public Vector3 GetCenterOffset(MapObject _mapObject) {
        if (_mapObject == null) {
            return Vector3.zero;
        }
        return Vector3.up * (_mapObject.MapSize.y * 0.5f);
    }

    /// <summary>
    /// Moves the view so that the point is in the centre, in _time seconds (0 at once); _onDone
    /// runs on arrival. Stops following.
    /// </summary>
    public void Show(Vector3 _position, Action _onDone = null, float _time = 0.5f) {
        StopFollow();
        moveFrom = focus;
        moveTo = ClampToBorders(Ground(_position));
        moveTime = 0f;
        moveDuration = Mathf.Max(0f, _time);
        moveDone = _onDone;
        if (moveDuration <= 0f) {
            focus = moveTo;
            moveDuration = -1f;
            moveDone = null;
            Apply(0f);
            _onDone.Execute();
        }
    }

    public void ShowInstant(Vector3 _position) {
        Show(_position, null, 0f);
    }

    /// <summary>
    /// Brings an object into the centre of the view. _owner is who asks, _isDoF the depth blur
    /// (nothing is drawn here), _offset a shift from the object, _forced moves even while moving
    /// is blocked.
    /// </summary>
    public void ShowObject(Transform _target, object _owner = null, bool isDoF = true, Vector3 _offset = default(Vector3), bool _forced = false) {
        if (_target == null) {
            return;
        }
        if (!_forced && (GetRestrictions() & Restrictions.Move) != 0 && !IsAllowedTarget(_target)) {
            return;
        }
        Show(_target.position + _offset);
    }

    /// <summary>
    /// Keeps the transform in the centre until StopFollow, another Show or a scroll.
    /// </summary>
    public void Follow(Transform _target) {
        moveDuration = -1f;
        moveDone = null;
        follow = _target;
        CurrentZoomTargets.Clear();
        if (_target != null) {
            CurrentZoomTargets.Add(_target);
        }
    }

    public void StopFollow() {
        follow = null;
        CurrentZoomTargets.Clear();
    }

    public void Zoom(ZoomLevel _level, bool _animate = true) {
        Zoom(ZoomOf(_level), _animate);
    }

    public void Zoom(float _zoom, bool _animate = true) {
        float target = Mathf.Clamp(_zoom, MinZoom, MaxZoom);
        if (!_animate || ZoomTime <= 0f) {
            zoom = zoomTo = target;
            zoomTimer = -1f;
            Apply(0f);
            return;
        }
        zoomFrom = zoom;
        zoomTo = target;
        zoomTimer = 0f;
    }

    private static float ZoomOf(ZoomLevel _level) {
        switch (_level) {
            case ZoomLevel.Closest: return 0.4f;
            case ZoomLevel.CLOSE: return 0.5f;
            case ZoomLevel.Near: return 0.6f;
            case ZoomLevel.LEVEL_1: return 0.7f;
            case ZoomLevel.FarmUI: return 0.75f;
            case ZoomLevel.Medium: return 0.85f;
            case ZoomLevel.Normal: return 1f;
            case ZoomLevel.Min: return 1.3f;
        }
        return 1f;
    }

    /// <summary>
    /// Shakes the view: _strength in thousandths of the view height, for _duration seconds,
    /// dying out when _fade is set.
    /// </summary>
    public static void SetCameraShake(float _strength, bool _fade, float _duration) {
        if (instance == null) {
            return;
        }
        instance.shakeStrength = _strength;
        instance.shakeFade = _fade;
        instance.shakeDuration = Mathf.Max(0f, _duration);
        instance.shakeTime = instance.shakeDuration;
    }

    private void Apply(float _delta) {
        Vector3 shake = Vector3.zero;
        if (shakeTime > 0f) {
            shakeTime -= _delta;
            float k = shakeFade && shakeDuration > 0f ? Mathf.Clamp01(shakeTime / shakeDuration) : 1f;
            float amplitude = shakeStrength * 0.001f * BaseSize * zoom * 0.01f * k;
            shake = new Vector3(UnityEngine.Random.Range(-amplitude, amplitude), 0f, UnityEngine.Random.Range(-amplitude, amplitude));
        }

        transform.position = focus - transform.forward * Distance + shake;
        if (camera != null) {
            camera.orthographicSize = BaseSize * zoom;
        }
    }

    private Vector3 ClampToBorders(Vector3 _point) {
        if (Map.instance == null || Map.instance.MapBorders == null) {
            return _point;
        }
        var borders = Map.instance.MapBorders;
        var bounds = new Bounds(borders.transform.position + borders.center, borders.size);
        _point.x = Mathf.Clamp(_point.x, bounds.min.x, bounds.max.x);
        _point.z = Mathf.Clamp(_point.z, bounds.min.z, bounds.max.z);
        return _point;
    }

    /// <summary>
    /// Where the line of sight through the point meets the ground.
    /// </summary>
    private Vector3 Ground(Vector3 _point) {
        Vector3 forward = transform.forward;
        if (Mathf.Abs(forward.y) < 0.0001f) {
            return new Vector3(_point.x, 0f, _point.z);
        }
        float t = -_point.y / forward.y;
        Vector3 result = _point + forward * t;
        result.y = 0f;
        return result;
    }

    #endregion

    #region Screen and map

    /// <summary>
    /// The ground point (y = 0) under the finger.
    /// </summary>
    public Vector3 ScreenPointToNavCoord() {
        return ScreenPointToNavCoord(Input.mousePosition);
    }

    /// <summary>
    /// The ground point (y = 0) under a screen point, seen through _camera or this camera.
    /// </summary>
    public Vector3 ScreenPointToNavCoord(Vector2 _screenPoint, Camera _camera = null) {
        Camera cam = _camera != null ? _camera : camera;
        Ray ray = cam.ScreenPointToRay(new Vector3(_screenPoint.x, _screenPoint.y, 0f));
        if (Mathf.Abs(ray.direction.y) < 0.0001f) {
            return new Vector3(ray.origin.x, 0f, ray.origin.z);
        }
        float t = -ray.origin.y / ray.direction.y;
        Vector3 point = ray.origin + ray.direction * t;
        point.y = 0f;
        return point;
    }

    /// <summary>
    /// The objects under the finger: a clickable collider first, then the map's objects on that
    /// cell, skipping the _depth topmost of those.
    /// </summary>
    public GameObject[] GetScreenPointObjects(int _depth = 0) {
        var result = new List<GameObject>();
        RaycastHit hit;
        if (Physics.Raycast(camera.ScreenPointToRay(Input.mousePosition), out hit, 500f, (int)LayersManager.clickable | (int)LayersManager.clicker)) {
            result.Add(hit.transform.gameObject);
        }
        if (MapSimple.Instance != null) {
            foreach (var mapObject in MapSimple.Instance.GetObjects(ScreenPointToNavCoord(), _depth)) {
                if (mapObject != null && !result.Contains(mapObject.gameObject)) {
                    result.Add(mapObject.gameObject);
                }
            }
        }
        return result.ToArray();
    }

    public GameObject GetScreenPointObject() {
        Transform target = FindTarget(Input.mousePosition);
        return target == null ? null : target.gameObject;
    }

    /// <summary>
    /// The object nearest to the centre of the view, or null for an empty list.
    /// </summary>
    public GameObject FindNearest(IList<GameObject> _objects) {
        GameObject best = null;
        float bestDistance = float.MaxValue;
        if (_objects == null) {
            return null;
        }
        foreach (var item in _objects) {
            if (item == null) {
                continue;
            }
            float distance = (Ground(item.transform.position) - focus).sqrMagnitude;
            if (distance < bestDistance) {
                bestDistance = distance;
                best = item;
            }
        }
        return best;
    }

    /// <summary>
    /// The entity nearest to the centre of the view, or null for an empty list.
    /// </summary>
    public T FindNearest<T>(IList<T> _entities) where T : EntityBase {
        T best = null;
        float bestDistance = float.MaxValue;
        if (_entities == null) {
            return null;
        }
        foreach (var item in _entities) {
            if (item == null) {
                continue;
            }
            float distance = (Ground(item.ViewObjectWorldPosition) - focus).sqrMagnitude;
            if (distance < bestDistance) {
                bestDistance = distance;
                best = item;
            }
        }
        return best;
    }

    /// <summary>
    /// Takes the object into the drag at once: it follows the finger while the finger is down.
    /// </summary>
    public void GrabMapObject(MapObject _object) {
        if (_object == null) {
            return;
        }
        StopFollow();
        draggedMapObject = _object;
        draggedObject = _object.transform;
        lastDragCell = _object.transform.position;
        dragOffset = Input.GetMouseButton(0) ? _object.transform.position - ScreenPointToNavCoord() : Vector3.zero;
        dragOffset.y = 0f;
        if (pressed) {
            dragging = true;
            BreakLongPress();
        }
    }

    /// <summary>
    /// What a tap at the screen point hits: a clickable collider, else the topmost clickable map
    /// object on that cell.
    /// </summary>
    private Transform FindTarget(Vector3 _screenPoint) {
        RaycastHit hit;
        if (Physics.Raycast(camera.ScreenPointToRay(_screenPoint), out hit, 500f, (int)LayersManager.clickable | (int)LayersManager.clicker)) {
            return hit.transform;
        }
        if (MapSimple.Instance != null) {
            var mapObject = MapSimple.Instance.GetObject(ScreenPointToNavCoord(_screenPoint));
            if (mapObject != null) {
                return mapObject.transform;
            }
        }
        return null;
    }

    private static T FindInParents<T>(Transform _transform) where T : class {
        for (Transform t = _transform; t != null; t = t.parent) {
            var component = t.GetComponent<T>();
            if (component != null) {
                return component;
            }
        }
        return null;
    }

    #endregion

    #region Pointer

    private void PressBegin() {
        pressed = true;
        dragging = false;
        scrolling = false;
        longPressDone = false;
        longPressTarget = null;
        pressPosition = Input.mousePosition;
        pressTime = Time.realtimeSinceStartup;
        pressTarget = FindTarget(pressPosition);

        if (draggedMapObject != null) {
            // A grabbed object stays in the drag while the finger starts on it.
            var objects = GetScreenPointObjects(0);
            if (Array.IndexOf(objects, draggedMapObject.gameObject) < 0) {
                draggedMapObject = null;
                draggedObject = null;
            }
            else {
                dragOffset = draggedMapObject.transform.position - ScreenPointToNavCoord();
                dragOffset.y = 0f;
                lastDragCell = draggedMapObject.transform.position;
            }
        }

        // A long press can start only on an object that can be charged.
        if (pressTarget != null && (GetRestrictions() & Restrictions.Clicks) == 0) {
            Transform target = PassClick(pressTarget, true);
            if (target != null && FindInParents<IClickChargeable>(target) != null) {
                longPressTarget = target;
                onLongPressStart.Execute(target);
            }
        }
    }

    private void PressHold() {
        Vector3 position = Input.mousePosition;
        if (!dragging && (position - pressPosition).magnitude >= DragThreshold) {
            dragging = true;
            BreakLongPress();
            scrollAnchor = ScreenPointToNavCoord(pressPosition);
        }

        if (dragging) {
            Drag(position);
            return;
        }

        if (longPressTarget != null && !longPressDone) {
            float progress = LongPressTime <= 0f ? 1f : (Time.realtimeSinceStartup - pressTime) / LongPressTime;
            onLongPressCharging.Execute(longPressTarget, Mathf.Clamp01(progress));
            if (progress >= 1f) {
                longPressDone = true;
                Transform target = longPressTarget;
                longPressTarget = null;
                var chargeable = FindInParents<IClickChargeable>(target);
                if (chargeable != null) {
                    chargeable.OnLongPress();
                }
            }
        }
    }

    private void PressEnd() {
        pressed = false;
        if (dragging) {
            // Raised for object drags and scrolls alike.
            dragging = false;
            scrolling = false;
            draggedObject = null;
            draggedMapObject = null;
            // A building lifted over a drop target (store, sell) stays in the map's drag: the target's window ends it.
            if (!InStorageButton.imWork)
                onDragEnd.Execute();
            return;
        }

        if (longPressDone) {
            // A long press starts a drag (Map's drag mode), which the lifted finger ends.
            onDragEnd.Execute();
            return;
        }
        BreakLongPress();
        Tap(Input.mousePosition);
    }

    private void BreakLongPress() {
        if (longPressTarget != null) {
            longPressTarget = null;
            onLongPressBreak.Execute();
        }
    }

    private void Tap(Vector3 _screenPoint) {
        preClick.Execute();

        Transform target = FindTarget(_screenPoint);
        if (target != null) {
            target = PassClick(target, false);
        }

        bool clicksBlocked = (GetRestrictions() & Restrictions.Clicks) != 0;
        if (target == null) {
            OnClick.Execute(null);
            if (clicksBlocked) {
                return;
            }
            onEmptySpaceClick.Execute();
            OnEmptyClick.Execute();
            return;
        }

        OnClick.Execute(target);
        if (clicksBlocked && !IsAllowedTarget(target)) {
            return;
        }
        var clickable = FindInParents<IClickable>(target);
        if (clickable != null) {
            clickable.OnTap();
        }
    }

    private static Transform PassClick(Transform _target, bool _isLongPress) {
        if (OnClickEntity == null) {
            return _target;
        }
        foreach (Func<Transform, bool, Transform> handler in OnClickEntity.GetInvocationList()) {
            _target = handler(_target, _isLongPress);
            if (_target == null) {
                break;
            }
        }
        return _target;
    }

    private void Drag(Vector3 _screenPoint) {
        // A map object taken into the drag stays in it until the finger is lifted; anything else
        // is asked for again each frame.
        if (draggedMapObject == null) {
            Transform dragged = null;
            if (onTryObjectDrag != null) {
                onTryObjectDrag(ref dragged);
            }
            draggedObject = dragged;
            if (dragged != null) {
                var mapObject = dragged.GetComponent<MapObject>();
                if (mapObject != null) {
                    draggedMapObject = mapObject;
                    dragOffset = mapObject.transform.position - ScreenPointToNavCoord(_screenPoint);
                    dragOffset.y = 0f;
                    lastDragCell = mapObject.transform.position;
                }
            }
        }

        if (draggedMapObject != null) {
            DragMapObject(_screenPoint);
            return;
        }
        if (draggedObject != null) {
            return;
        }
        Scroll(_screenPoint);
    }

    private void DragMapObject(Vector3 _screenPoint) {
        Vector3 point = ScreenPointToNavCoord(_screenPoint) + dragOffset;
        Vector3 cell = Map.SnapToNavGrid(point, draggedMapObject.MapSize);
        if (cell == lastDragCell) {
            return;
        }
        lastDragCell = cell;
        draggedMapObject.transform.position = cell;
        if (onDragCellProgress != null) {
            foreach (Func<bool> handler in onDragCellProgress.GetInvocationList()) {
                handler();
            }
        }
    }

    private void Scroll(Vector3 _screenPoint) {
        if ((GetRestrictions() & Restrictions.Move) != 0) {
            return;
        }
        if (follow != null || moveDuration >= 0f) {
            StopFollow();
            moveDuration = -1f;
            moveDone = null;
        }
        if (!scrolling) {
            scrolling = true;
            OnScrollBegin.Execute();
            onScroll.Execute();
        }
        // Keeps the ground point first touched under the finger.
        Vector3 under = ScreenPointToNavCoord(_screenPoint);
        focus = ClampToBorders(focus + (scrollAnchor - under));
        Apply(0f);
    }

    #endregion

    #region Restrictions

    /// <summary>
    /// Blocks the given parts of the control for a shared anonymous owner; None releases it.
    /// </summary>
    public static void Block(Restrictions _restrictions = Restrictions.Everything) {
        SetBlock(anonymousOwner, _restrictions);
    }

    /// <summary>
    /// Blocks the given parts of the control for the owner, replacing its previous block.
    /// </summary>
    public static void Block(UnityEngine.Object _owner, Restrictions _restrictions) {
        SetBlock(_owner, _restrictions);
    }

    public static void Unblock(UnityEngine.Object _owner) {
        blocks.Remove(_owner);
        UpdateRestrictions();
    }

    /// <summary>
    /// Lifts the permitted parts of any block for the owner, and keeps the target entities and UI
    /// objects usable while clicks or UI are blocked. Replaces the owner's previous allowance.
    /// </summary>
    public static void Allow(UnityEngine.Object _owner, Restrictions _permissions, IList<EntityBase> _targets = null, IList<GameObject> _uiTargets = null) {
        allowances[_owner] = new Allowance {
            Permissions = _permissions,
            Targets = _targets,
            UITargets = _uiTargets,
        };
        UpdateRestrictions();
    }

    public static void Allow(UnityEngine.Object _owner, Restrictions _permissions, EntityBase _target = null, params GameObject[] extraGameObjects) {
        allowances[_owner] = new Allowance {
            Permissions = _permissions,
            Target = _target,
            UITargets = extraGameObjects,
        };
        UpdateRestrictions();
    }

    public static void Disallow(UnityEngine.Object _owner) {
        allowances.Remove(_owner);
        UpdateRestrictions();
    }

    /// <summary>
    /// Recomputes what is blocked now: every owner's block, less every owner's permissions.
    /// </summary>
    public static void UpdateRestrictions() {
        Restrictions blocked = Restrictions.None;
        foreach (var pair in blocks) {
            // A destroyed owner no longer blocks anything.
            var owner = pair.Key as UnityEngine.Object;
            if (!ReferenceEquals(owner, null) && owner == null) {
                continue;
            }
            blocked |= pair.Value;
        }
        Restrictions permitted = Restrictions.None;
        foreach (var pair in allowances) {
            var owner = pair.Key as UnityEngine.Object;
            if (!ReferenceEquals(owner, null) && owner == null) {
                continue;
            }
            permitted |= pair.Value.Permissions;
        }
        restrictions = blocked & ~permitted;
    }

    public static Restrictions GetRestrictions() {
        return restrictions;
    }

    /// <summary>
    /// True when the UI object is outside every allowed UI object, so a UI block applies to it.
    /// </summary>
    public static bool CheckUINoChild(GameObject _object) {
        if (_object == null) {
            return true;
        }
        foreach (var allowance in allowances.Values) {
            if (allowance.UITargets == null) {
                continue;
            }
            foreach (var ui in allowance.UITargets) {
                if (ui != null && (_object.transform == ui.transform || _object.transform.IsChildOf(ui.transform))) {
                    return false;
                }
            }
        }
        return true;
    }

    private static void SetBlock(object _owner, Restrictions _restrictions) {
        if (_restrictions == Restrictions.None) {
            blocks.Remove(_owner);
        }
        else {
            blocks[_owner] = _restrictions;
        }
        UpdateRestrictions();
    }

    /// <summary>
    /// A tapped transform passes a click block when it belongs to an allowed entity or lies
    /// under an allowed object.
    /// </summary>
    private static bool IsAllowedTarget(Transform _target) {
        var view = FindInParents<EntityView>(_target);
        EntityBase entity = view == null ? null : view.Entity;
        foreach (var allowance in allowances.Values) {
            if (entity != null) {
                if (allowance.Target == entity) {
                    return true;
                }
                if (allowance.Targets != null && allowance.Targets.Contains(entity)) {
                    return true;
                }
            }
            if (allowance.UITargets != null) {
                foreach (var ui in allowance.UITargets) {
                    if (ui != null && (_target == ui.transform || _target.IsChildOf(ui.transform))) {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// While the UI is blocked, UI hits outside the allowed objects are dropped.
    /// </summary>
    private void FilterUIRaycast(List<RaycastResult> _results, PointerEventData _eventData) {
        if ((GetRestrictions() & Restrictions.UI) == 0) {
            return;
        }
        _results.RemoveAll(r => r.gameObject != null && CheckUINoChild(r.gameObject));
    }

    #endregion
}
