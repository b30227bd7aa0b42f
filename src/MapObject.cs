/*
 * Connects a placed map entity to the scene. It keeps a static registry of enabled objects, sizes
 * box colliders from the entity's map footprint, hands its bounding box to the map's nav-area
 * code, and plays scale tweens for appearing, tapping and selection. Init must run after data is
 * assigned. On the first call it queues the object, and one shared coroutine on the map builds
 * colliders for a few objects per frame, raising OnAllCollidersActivated once the queue is empty.
 * OnDisable releases claimed graph nodes and restores scale, so a later Init takes the short path:
 * it clears the node lists, reapplies them to the map and does not queue again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK.Entities;
using Pathfinding;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

public class MapObject : MonoBehaviour, IMapObject, IClickChargeable, IClickable, IEventSystemHandler
{
    #region PublicStatic

    /// <summary>
    /// Signature of the static select and long-press hooks; OnLongPress ignores the returned bool.
    /// </summary>
    public delegate bool EventHandler(MapObject mapObject);

    /// <summary>
    /// Holds each currently enabled MapObject: added in OnEnable and removed in OnDisable, so a
    /// disabled object is absent even though it still exists.
    /// </summary>
    public static readonly List<MapObject> objectList = new List<MapObject>();

    public enum AreaType
    {
        Normal = 0,
        NoCheck = 1,
        Clicker = 2
    }

    /// <summary>
    /// FreeWalker and YardUnit make IsDynamic true. FreeWalker is also what ObjectType reports when
    /// no data is set.
    /// </summary>
    public enum Type
    {
        Normal = 0,
        YardUnit = 1,
        Yard = 2,
        FreeWalker = 3
    }

    #endregion

    #region Start

    #region Public

    /// <summary>
    /// OnInit is raised at the end of SetCollider, once colliders are built and the nav area is
    /// applied; OnRemove is raised at the end of OnDisable.
    /// </summary>
    public static System.Action<MapObject> OnInit;
    public static System.Action<MapObject> OnRemove;

    #endregion

    #region Private

    /// <summary>
    /// Objects waiting for collider setup, drained from the front by ActQueue. Default entities
    /// that have a category go to the back and all others to the front. The 150 is only the
    /// starting capacity.
    /// </summary>
    private static List<MapObject> ActivationQueue        = new List<MapObject>(150);
    public static event System.Action OnAllCollidersActivated;

    #endregion

    #region MonoBehavior Implementation

    /// <summary>
    /// Puts the object on the clickable layer and picks the transform that scale tweens and flips
    /// act on. With none assigned, it takes the first Billboard found within two levels below
    /// (skipping children named "childs"), and Is2DRoot follows whether that billboard is enabled;
    /// otherwise the object itself is used with a unit base scale.
    /// </summary>
    protected virtual void Awake()
    {
        gameObject.layer = LayersManager.clickableLayer;
        if (ScalingRoot == null)
        {
            Billboard billboard = GetComponentInChildren<Billboard>(transform, 2, "childs");
            if (billboard != null)
            {
                Is2DRoot = billboard.enabled;
                ScalingRoot = billboard.transform;
                // Abs drops any mirroring sign, so flips can be applied on top of a positive base.
                baseScale = ScalingRoot.transform.localScale.Abs();
            }
            else
            {
                Is2DRoot = false;
                ScalingRoot = transform.transform;
                baseScale = Vector3.one;
            }
        }
        else
        {
            baseScale = ScalingRoot.transform.localScale.Abs();
        }
    }

    protected virtual void OnEnable()
    {
        objectList.Add(this);
    }

    protected virtual void OnDisable()
    {
        // Restores the base magnitude but keeps each axis sign, so an interrupted tween does not
        // leave the object shrunk and a flip survives. Example: baseScale (2,2,1) and localScale
        // (-0.4,1.1,1) give (-2,2,1).
        if (ScalingRoot != null)
            ScalingRoot.localScale = Vector3.Scale(baseScale, ScalingRoot.localScale.Sign());
        objectList.Remove(this);

        if (SafetyNodes != null)
        {
            // Removes this object from the safety-zone list of each node it was registered on,
            // skipping null nodes and nodes that have no list.
            foreach (GraphNode safetyNode in SafetyNodes)
            {
                if (safetyNode == null || safetyNode.SafetyZones == null)
                    continue;
                safetyNode.SafetyZones.Remove(this);
            }
            SafetyNodes.Clear();
        }

        if (Nodes != null)
        {
            // Releases footprint cells: their penalty drops to zero and they no longer point back
            // at this object.
            foreach (GraphNode mapNode in Nodes)
            {
                mapNode.Penalty = 0;
                mapNode.mapObject = null;
            }
            Nodes.Clear();
        }

        if (BonusNodes != null)
            BonusNodes.Clear();

        // Covers an object disabled before the coroutine reached it, so it is not activated later.
        ActivationQueue.Remove(this);
        MapObject.OnRemove.Execute(this);
    }

    protected virtual void OnDestroy()
    {
    }

    /// <summary>
    /// Depth-limited depth-first search that returns the first match. It checks the transform
    /// itself, then recurses into children with one less depth, skipping children whose name equals
    /// _nodeRestricted. With _maxDepth 2 it checks the root, then the children (depth 1), then the
    /// grandchildren (depth 0, checked but not searched further).
    /// </summary>
    private static T GetComponentInChildren<T>(Transform _object, int _maxDepth, string _nodeRestricted) where T : Component
    {
        T comp = _object.GetComponent<T>();
        if (comp != null)
            return comp;
        if (--_maxDepth >= 0)
        {
            foreach (Transform child in _object)
            {
                if (child.name == _nodeRestricted)
                    continue;
                T _comp = GetComponentInChildren<T>(child, _maxDepth, _nodeRestricted);
                if (_comp != null)
                    return _comp;
            }
        }
        return null;
    }

    #endregion

    #region Init

    public void Init()
    {
        // Re-init after re-enable. The lists and colliders already exist, so the lists are emptied
        // and refilled through ApplyToMap, and the object is not queued again.
        if (isInitialized == true)
        {
            ScalingRoot.localScale = Vector3.Scale(baseScale, ScalingRoot.localScale.Sign());
            Nodes.Clear();
            SafetyNodes.Clear();
            BonusNodes.Clear();
            ApplyToMap();
            PlayAppearance();
            return;
        }

        View = data.Entity.ViewObject;
        isInitialized = true;
        // Reached only on the first Init, so the destroy handler is subscribed once.
        data.Entity.OnThisEntityDestroy += OnBeforeDestroy;
        
        MapSize = data.MapSize.CeilXZ();
        // Larger footprints squash less. A 2x2 size gives 3/2, clamped to 1. A 6x6 size gives 3/6
        // = 0.5, which halves the tween distortion.
        animationKoef = Mathf.Min(1, 3 / (MapSize.x * 0.5f + MapSize.z * 0.5f));
        Nodes = new List<GraphNode>((int) MapSize.x * (int) MapSize.z);
        // Starting capacity equal to the cells in a one-cell ring around the footprint: for 3x2
        // that is (3+2)*2+4 = 14, which matches 5*4 minus 6.
        SafetyNodes = new List<GraphNode>(((int) MapSize.x + (int) MapSize.z) * 2 + 4);
        BonusNodes = new List<GraphNode>(SafetyNodes.Capacity + (((int) MapSize.x + (int) MapSize.z) + 4) * 2);

        // Default entities with a category wait at the back; everything else is put first so it
        // gets colliders sooner.
        if (data.Entity.IsDefault & data.Entity.EntityData.Category != EntityCategory.None)
            ActivationQueue.Add(this);
        else
            ActivationQueue.Insert(0, this);

        // Only one drain coroutine runs at a time. It is hosted on Map.instance, so it does not
        // depend on this object staying alive.
        if (routine == null)
            routine = Map.instance.StartCoroutine(ActQueue());

        PlayAppearance();
    }
    
    /// <summary>
    /// A false flag destroys the colliders this object cached and then this component; a true flag
    /// does nothing.
    /// </summary>
    private void OnBeforeDestroy(bool _b)
    {
        if (_b)
            return;
        if (colliders != null)
            foreach (BoxCollider col in colliders)
                Destroy(col);
        Destroy(this);
    }

    private static Coroutine routine;
    /// <summary>
    /// Waits 0.15 s, then repeatedly activates the head of the queue. The loop moves forward only
    /// because InitColliders removes the object from the queue, directly or through SetCollider;
    /// null heads are dropped here. i counts 0,1,2,3 and the check at 3 resets it, so four objects
    /// are activated per frame. Clearing routine at the end lets the next Init start a fresh run.
    /// </summary>
    private static IEnumerator ActQueue()
    {
        yield return new WaitForSeconds(.15f);
        int i = 0;
        while (ActivationQueue.Count > 0)
        {
            MapObject mapObject = ActivationQueue[0];
            // Unity's overloaded equality also treats destroyed objects as null, so they are
            // removed here instead of activated.
            if (mapObject != null)
            {
                mapObject.InitColliders();
                if (i++ >= 3)
                {
                    i = 0;
                    yield return null;
                }
            }
            else
            {
                ActivationQueue.RemoveAt(0);
            }
        }

        OnAllCollidersActivated.Execute();
        routine = null;
    }

    /// <summary>
    /// Setting initialized lets later IsClickable changes build colliders. Clickable objects get
    /// the full SetCollider path. Others only disable their existing box colliders and leave the
    /// queue, without ApplyToMap or OnInit.
    /// </summary>
    private void InitColliders()
    {
        initialized = true;
        if (IsClickable == true)
        {
            SetCollider();
        }
        else
        {
            foreach (var col in GetComponents<BoxCollider>())
                col.enabled = false;
            ActivationQueue.Remove(this);
        }
    }

    /// <summary>
    /// Builds colliders on demand, for example before the queue reaches this object; SetCollider
    /// also removes it from the queue.
    /// </summary>
    public void RequestColliders()
    {
        if (this.colliders == null)
            SetCollider();
    }
    
    /// <summary>
    /// Resizes an existing collider to the current data.MapSize using the same geometry as
    /// SetCollider. The nav area is reapplied even when no collider exists.
    /// </summary>
    public void ResetCollider()
    {
        if (collider != null)
        {
            var size = data.MapSize;
            if (Is2DRoot && ScalingRoot.gameObject == gameObject)
            {
                // For a 2D root on this object, the whole size is multiplied by diagonal/x. Size
                // (2,1,z) gives sqrt(5)/2, about 1.118, on every axis, and the center sits at half
                // the unscaled height.
                float len_2d = size.x;
                float size_z = size.y;
                float diagonal = Mathf.Sqrt(len_2d * len_2d + size_z * size_z);
                float angle_with_x = diagonal / size.x;
                size *= angle_with_x;
                collider.center = Vector3.zero + Vector3.up * (data.MapSize.y * .5f);
                collider.size = size;
            }
            else
            {
                // The box reaches ColliderSinkHeight below the pivot. Height 1 gives center 0.4
                // and size 1.2, spanning -0.2 to 1.0.
                collider.center = Vector3.up * ((-ColliderSinkHeight + size.y) * .5f);
                collider.size = size + Vector3.up * ColliderSinkHeight;
            }
        }
        ApplyToMap();
    }

    /// <summary>
    /// Creates a collider only for dynamic objects: a trigger paired with a kinematic, gravity-free
    /// Rigidbody. Static objects use whatever box colliders they already carry. It then caches all
    /// box colliders, enables them according to IsClickable, leaves the queue, applies the nav area
    /// and raises OnInit.
    /// </summary>
    private void SetCollider()
    {
        if (IsDynamic)
        {
            if (collider == null)
            {
                collider = gameObject.AddComponent<BoxCollider>();
                Rigidbody rb = gameObject.AddComponent<Rigidbody>();
                if (rb != null)
                {
                    rb.isKinematic = true;
                    rb.useGravity = false;
                }
            }
            collider.isTrigger = true;

            var size = data.MapSize;
            if (Is2DRoot && ScalingRoot.gameObject == gameObject)
            {
                float len_2d = size.x;
                float size_z = size.y;
                float diagonal = Mathf.Sqrt(len_2d * len_2d + size_z * size_z);
                float angle_with_x = diagonal / size.x;
                size *= angle_with_x;
                collider.center = Vector3.zero + Vector3.up * (data.MapSize.y * .5f);
                collider.size = size;
            }
            else
            {
                collider.center = Vector3.up * ((-ColliderSinkHeight + size.y) * .5f);
                collider.size = size + Vector3.up * ColliderSinkHeight;
            }
        }

        // A non-null colliders array is the "setup done" marker checked by Collider,
        // RequestColliders and IsClickable.
        colliders = GetComponents<BoxCollider>();
        foreach (var col in colliders)
            col.enabled = IsClickable;

        ActivationQueue.Remove(this);
        ApplyToMap();
        MapObject.OnInit.Execute(this);
    }

    #endregion

    #endregion

    #region Public

    /// <summary>
    /// Depth of the collider and bounding box below the pivot; it is also the starting scale of the
    /// appearance tween.
    /// </summary>
    public const float ColliderSinkHeight = 0.200f;

    [NonSerialized] public ComponentMapObjectData data;
    [NonSerialized] public EntityView View;
    public bool Draggable = true;
    public uint GroupMask = 1;
    public int Penalty = 500;
    [HideInInspector] public GraphNode node;
    
    public Vector3 MapSize { get; private set; }

    /// <summary>
    /// Object type
    /// </summary>
    public Type ObjectType
    {
        // With no data, the properties below default to FreeWalker, NoCheck, no safety and not
        // storeable.
        get { return data == null ? Type.FreeWalker : data.ObjectType; }
    }

    /// <summary>
    /// Area check type
    /// </summary>
    public AreaType AreaMethod
    {
        get { return data == null ? AreaType.NoCheck : data.AreaMethod; }
    }


    public bool UseSafety
    {
        get { return data != null && data.UseSafety; }
    }
    
    /// <summary>
    /// Is object storeable
    /// </summary>
    public bool Storeable
    {
        get { return data != null && data.Storeable; }
    }

    /// <summary>
    /// Builds colliders on first access. The collider field is only assigned for dynamic objects,
    /// so static objects get null here.
    /// </summary>
    public BoxCollider Collider
    {
        get
        {
            if (colliders == null)
                SetCollider();
            return collider;
        }
    }

    /// <summary>
    /// Hides the inherited Component.collider.
    /// </summary>
    private new BoxCollider collider;
    private BoxCollider[] colliders;
    private bool initialized;
    /// <summary>
    /// Before InitColliders has run, the setter only stores the flag, and the queue applies it
    /// later. After that, it toggles the cached colliders or builds them if they are missing.
    /// </summary>
    public bool IsClickable
    {
        get { return _isClickable; }
        set
        {
            if (_isClickable == value)
                return;
            _isClickable = value;

            if (colliders == null)
            {
                if (initialized == false)
                    return;
                SetCollider();
            }
            else
            {
                foreach (var col in colliders)
                    col.enabled = value;
            }
        }
    }

    private bool _isClickable;
    private bool isFlipped;
    public bool Is2DRoot;
    public Transform ScalingRoot;
    private Vector3 baseScale;

    public bool IsFlipped
    {
        get { return isFlipped; }
        set { SetFlipped(value); }
    }
    
    /// <summary>
    /// Mirrors only 2D roots. It recomputes MapSize and snaps to the nav grid. Passing false for
    /// _applyToMap stops after snapping. Otherwise, outside drag mode the nav area is reapplied
    /// once Init has run, and in drag mode the object is handed to SwitchDrag.
    /// </summary>
    public void SetFlipped(bool _isFlipped, bool _applyToMap = true)
    {
        if (isFlipped == _isFlipped)
            return;

        isFlipped = _isFlipped;
        if (Is2DRoot)
            ScalingRoot.localScale = baseScale.SetX(Mathf.Abs(baseScale.x) * (isFlipped == false ? 1 : -1));

            
        if (data != null)
            MapSize = data.MapSize.CeilXZ();

        Map.SnapToNavGrid(this);

        if (!_applyToMap)
            return;

        if (Map.instance.currentMode != Map.MapControlMode.Drag)
        {
            if (isInitialized)
                ApplyToMap();
        }
        else
        {
            Map.instance.SwitchDrag(this);
        }
    }

    public Vector3 Size
    {
        get { return data.MapSize; }
    }

    public bool IsDynamic
    {
        get
        {
            // Unlike ObjectType, this reads data directly, so data must be set.
            return data.IsDynamic || data.ObjectType == Type.FreeWalker || data.ObjectType == Type.YardUnit;
        }
    }

    public Transform BubbleNode
    {
        get { return View.BubbleNode; }
    }

    public Bounds BoundingBox
    {
        get {return BoundingBoxCeiled; }
    }
    
    public Bounds BoundingBoxCeiled
    {
        get { return BoundingBoxCeiledFor(transform.position); }
    }

    /// <summary>
    /// Uses the ceiled MapSize, which stays zero until Init or SetFlipped sets it. Height 2 gives
    /// center +0.9 and size 2.2, spanning -0.2 to 2.0 relative to the position.
    /// </summary>
    public Bounds BoundingBoxCeiledFor(Vector3 _position)
    {
        Vector3 sizeAdapted = MapSize + Vector3.up * ColliderSinkHeight;
        return new Bounds(_position + Vector3.up * ((-ColliderSinkHeight + MapSize.y) * .5f), sizeAdapted);
    }

    [Obsolete("Use Draggable instead")]
    public bool draggable
    {
        get { return Draggable; }
        set { Draggable = value; }
    }

    [Obsolete("Use IsClickable instead")]
    public bool isClickable
    {
        get { return IsClickable; }
        set { IsClickable = value; }
    }

    [Obsolete("Use BoundingBox instead")]
    public Bounds boundingBox
    {
        get { return BoundingBox; }
    }

    [Obsolete("Use BubbleNode instead")]
    public Transform bubbleNode
    {
        get { return BubbleNode; }
    }

    /// <summary>
    /// OnDisable treats Nodes as the footprint cells this object claimed. All three lists are
    /// cleared on disable and on re-init.
    /// </summary>
    public List<GraphNode> Nodes;
    public List<GraphNode> SafetyNodes;
    public List<GraphNode> BonusNodes;
    public Func<MapObject, EntityData, GraphNode, bool> NodeIsAvailable;
    
    /// <summary>
    /// Stays 1 until Init computes it from the footprint.
    /// </summary>
    private float animationKoef = 1f;
    private bool isInitialized;
    /// <summary>
    /// Collects the sorting-layer restore callbacks added by ChangeSortingLayer.
    /// </summary>
    private System.Action OnDeselect;
    private FloatLinearTweener tweener;
    
    public static MapObject.EventHandler onMapObjectSelect;
    public static MapObject.EventHandler onMapObjectLongPress;

    #endregion

    #region Logic

    /// <summary>
    /// Draws footprint nodes as green cubes, bonus nodes as yellow wire boxes and safety nodes as
    /// red wire boxes. It needs the lists that Init creates.
    /// </summary>
    public void OnDrawGizmos()
    {
        if (data == null)
            return;

        {
            var color = Color.green;
            color.a = 0.5f;
            Gizmos.color = color;
            foreach (var node in Nodes)
                Gizmos.DrawCube((Vector3) node.position, new Vector3(1f, 0.05f, 1f));
        }
        {
            var color = Color.yellow;
            color.a = 0.5f;
            Gizmos.color = color;
            foreach (var node in BonusNodes)
                Gizmos.DrawWireCube((Vector3) node.position, new Vector3(1f, 0.05f, 1f));
        }
        {
            var color = Color.red;
            color.a = 0.5f;
            Gizmos.color = color;
            foreach (var node in SafetyNodes)
                Gizmos.DrawWireCube((Vector3) node.position, new Vector3(1f, 0.05f, 1f));
        }
    }

    public void OnDrawGizmosSelected()
    {
        if (data == null)
            return;
        
        // Removing the sink and raising the center by half of it gives a box from the pivot up to
        // MapSize.y; the white rectangle marks the footprint at the pivot height.
        Vector3 size = BoundingBox.size - Vector3.up * ColliderSinkHeight;
        Vector3 position = BoundingBox.center + Vector3.up * ColliderSinkHeight * .5f;

        Gizmos.color = Color.green;
        Gizmos.DrawWireCube(position, size);

        Gizmos.color = Color.white;
        Gizmos.DrawWireCube(position - new Vector3(0, size.y * .5f, 0), new Vector3(BoundingBox.size.x, 0, BoundingBox.size.z));
    }

    /// <summary>
    /// Moves a scale factor toward one by animationKoef. With 0.5, (1.1,0.8,1.1) becomes
    /// (1.05,0.9,1.05).
    /// </summary>
    Vector3 AnimKoef(Vector3 _vec)
    {
        return Vector3.one + (_vec - Vector3.one) * animationKoef;
    }
    
    /// <summary>
    /// Squash-and-stretch keyframes over 0.3 s. 2D roots keep z at 1 and pass baseScale rather than
    /// one as the reference scale.
    /// </summary>
    public void Pump()
    {
        if (Is2DRoot == false)
            TweenScaleMulti.Begin(ScalingRoot.gameObject, 0.3f, Vector3.one, new[]
                                                            {
                                                                Vector3.one,
                                                                AnimKoef(new Vector3(1.1f, 0.8f, 1.1f)),
                                                                AnimKoef(new Vector3(0.95f, 1.1f, 0.95f)),
                                                                Vector3.one
                                                            });
        else
            TweenScaleMulti.Begin(ScalingRoot.gameObject, 0.3f, baseScale, new[]
                                                                  {
                                                                      Vector3.one,
                                                                      AnimKoef(new Vector3(1.1f, 0.8f, 1f)),
                                                                      AnimKoef(new Vector3(0.95f, 1.1f, 1f)),
                                                                      Vector3.one
                                                                  });
    }

    /// <summary>
    /// Same keyframes as Pump, but starting at ColliderSinkHeight (0.2), so the object grows in
    /// from a small size.
    /// </summary>
    public void PlayAppearance()
    {
        if (Is2DRoot == false)
            TweenScaleMulti.Begin(ScalingRoot.gameObject, 0.3f, Vector3.one, new[]
                                                            {
                                                                Vector3.one * ColliderSinkHeight,
                                                                AnimKoef(new Vector3(1.1f, 0.8f, 1.1f)),
                                                                AnimKoef(new Vector3(0.95f, 1.1f, 0.95f)),
                                                                Vector3.one
                                                            });
        else
            TweenScaleMulti.Begin(ScalingRoot.gameObject, 0.3f, baseScale, new[]
                                                                  {
                                                                      new Vector3(ColliderSinkHeight, ColliderSinkHeight, 1),
                                                                      AnimKoef(new Vector3(1.1f, 0.8f, 1f)),
                                                                      AnimKoef(new Vector3(0.95f, 1.1f, 1f)),
                                                                      Vector3.one
                                                                  });
    }

    /// <summary>
    /// Passes baseScale whatever Is2DRoot is: a slow 2 s, ±5% idle wobble on any object.
    /// </summary>
    public void StartDisney(GameObject obj)
    {
        TweenScaleDisney.Begin(obj, 2f, baseScale, new[]
                                                                {
                                     Vector3.one,
                                     new Vector3(1.05f, 0.95f, 1.05f),
                                     new Vector3(0.95f, 1.05f, 0.95f),
                                     Vector3.one
                                 });
    }

    public void StopDisney(GameObject obj)
    {
        TweenScaleDisney.Stop(obj);
    }

    public void StartDisney()
    {
        if (Is2DRoot == false)
            TweenScaleDisney.Begin(ScalingRoot.gameObject, 2f, Vector3.one, new[]
                                                            {
                                     Vector3.one,
                                     new Vector3(1.05f, 0.95f, 1.05f),
                                     new Vector3(0.95f, 1.05f, 0.95f),
                                     Vector3.one
                                 });
        else
            TweenScaleDisney.Begin(ScalingRoot.gameObject, 2f, baseScale, new[]
                                                                  {
                                                                      Vector3.one,
                                                                      new Vector3(1.05f, 0.95f, 1.05f),
                                                                      new Vector3(0.95f, 1.05f, 0.95f),
                                                                      Vector3.one
                                                                  });
    }

    public void StopDisney()
    {
        TweenScaleDisney.Stop(ScalingRoot.gameObject);
    }

    public virtual void OnTap()
    {
        if (data != null)
            data.OnObjectSelect();
    }
    
    /// <summary>
    /// Non-draggable objects ignore long presses. Otherwise the static hook runs before Select.
    /// </summary>
    public virtual void OnLongPress()
    {
        if (!Draggable)
            return;
        if (MapObject.onMapObjectLongPress != null)
            MapObject.onMapObjectLongPress(this);
        Select();
    }

    /// <summary>
    /// Fences never touch the nav area. The category comes from the builder's target entity when
    /// the entity is an EntityBuilder, and from the entity's own data otherwise.
    /// </summary>
    public void ApplyToMap(bool _forceClear = false)
    {
        EntityBuilder builder = data.Entity as EntityBuilder;
        EntityCategory entityCat = builder != null ? builder.Entity.Category : data.Entity.EntityData.Category;
        if (entityCat != EntityCategory.Fence)
            Map.ApplyNavArea(BoundingBox, this, false, _forceClear);
    }
    
    public void StartDrag(System.Action _onDragConfirm = null, System.Action _onDragCancel = null)
    {
        Map.instance.StartDrag(this, _onDragConfirm, _onDragCancel);
    }

    /// <summary>
    /// Moves every sprite, including inactive ones, to the "Overlay" layer and records the previous
    /// names. Each call adds another restore closure, which skips renderers destroyed since then.
    /// </summary>
    private void ChangeSortingLayer() {
        SpriteRenderer[] srs = gameObject.GetComponentsInChildren<SpriteRenderer>(true);
        string[] layers = new string[srs.Length];
        for (int i = 0; i < srs.Length; i++) {
            layers[i] = srs[i].sortingLayerName;
            srs[i].sortingLayerName = "Overlay";
        }
        OnDeselect += () => {
            for (int i = 0; i < srs.Length; i++) {
                if (srs[i] != null)
                    srs[i].sortingLayerName = layers[i];
            }
        };
   }

    /// <summary>
    /// Pumps, hides both highlights, ensures the tweener exists, raises the sprites and plays the
    /// tweener forward.
    /// </summary>
    public virtual void Select()
    {
        Pump();
        SelectionHighlight.instance.Hide();
        RoadHighlight.instance.Hide();
        SetupSelectionTweener();
        ChangeSortingLayer();
        if (tweener)
            tweener.PlayForward();
    }

    /// <summary>
    /// Restores the sorting layers and plays the tweener in reverse.
    /// </summary>
    public virtual void Deselect()
    {
        OnDeselect.Execute();
        SelectionHighlight.instance.Hide();
        if (tweener)
            tweener.PlayReverse();
    }

    /// <summary>
    /// Jumps the tweener straight to its end value.
    /// </summary>
    public void SelectSkipToEnd()
    {
        if (tweener != null)
            tweener.value = tweener.to;
    }
    
    /// <summary>
    /// Built once and kept until reverse playback finishes. It is configured only when there are
    /// children. It sets every sprite's alpha to the value and moves the first child from one unit
    /// above toward its rest position by value squared: 0.5 gives 25% of the way.
    /// </summary>
    private void SetupSelectionTweener()
    {
        if (tweener)
            return;

        tweener = gameObject.AddComponent<FloatLinearTweener>();
        if (transform.childCount > 0)
        {
            SpriteRenderer[] srs = gameObject.GetComponentsInChildren<SpriteRenderer>(true);
            Transform t = transform.GetChild(0);
            Vector3 op = t.localPosition;
            Vector3 tp = op + Vector3.up;
            tweener.Set(1, 1, 0.6f, 2.5f, 2.5f,
                delegate(float value)
                {
                    for (int i = 0; i < srs.Length; i++)
                    {
                        SpriteRenderer sr = srs[i];
                        if (sr == null)
                            continue;
                        Color c = sr.color;
                        c.a = value;
                        sr.color = c;
                    }
                    t.localPosition = Vector3.Lerp(tp, op, value * value);
                },
                delegate
                {
                    // Finishing in reverse pumps the entity and destroys the tweener, so the next
                    // Select builds a fresh one.
                    if (tweener.direction == false)
                    {
                        data.Pump();
                        Destroy(tweener);
                    }
                }
            );
        }
    }
    #endregion
}
