/*
 * Keeps a grid of cells over the A* grid graph so that a world position can be turned into the map
 * objects found there, for picking, and so that cells can carry an area index. Each cell holds its
 * entries sorted by priority. Registering a static object fills its footprint cells and then extra
 * bands of cells shifted diagonally toward -x and -z, whose size depends on the object's height
 * and the camera pitch. A per-object list of every cell it was put into lets later calls undo the
 * placement. Two static events feed puts and removals through the singleton that Awake sets.
 */
using System;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;
using Object = UnityEngine.Object;

public class MapSimple : MonoBehaviour
{
    /// <summary>
    /// Integer cell coordinates: X comes from world x and Y from world z.
    /// </summary>
    public struct Point
    {
        public int X, Y;
        public Point(int _x, int _y)
        {
            X = _x;
            Y = _y;
        }
    }

    /// <summary>
    /// A null CollisionChecker means any point in the cell hits the object.
    /// </summary>
    private class NodeElement
    {
        public IMapObject Object;
        public int Priority;
        public Func<Vector3, bool> CollisionChecker;

        public NodeElement(IMapObject _o, int _priority, Func<Vector3, bool> _collisionChecker = null)
        {
            Object = _o;
            Priority = _priority;
            CollisionChecker = _collisionChecker;
        }
    }

    /// <summary>
    /// Entries stay ordered by descending priority; an AreaIndex of -1 means no area has been
    /// assigned.
    /// </summary>
    private class Node
    {
        List<NodeElement> Objects = new List<NodeElement>();
        public int AreaIndex = -1;

        /// <summary>
        /// Inserts before the first entry with a strictly lower priority, so equal priorities keep
        /// their order of addition: with priorities [3,1], adding 1 gives [3,1,new 1].
        /// </summary>
        public void Add(IMapObject _object, int _priority = 0, Func<Vector3, bool> _collisionChecker = null)
        {
            for (int i = 0; i < Objects.Count; i++)
            {
                NodeElement el = Objects[i];
                if (_priority > el.Priority)
                {
                    Objects.Insert(i, new NodeElement(_object, _priority, _collisionChecker));
                    return;
                }
            }

            Objects.Add(new NodeElement(_object, _priority, _collisionChecker));
            return;
        }

        /// <summary>
        /// Drops one matching entry only, searching from the end, so an object added twice to a
        /// cell needs two calls.
        /// </summary>
        public void Remove(IMapObject _object)
        {
            for (int i = Objects.Count - 1; i >= 0; i--)
                if (Objects[i].Object == _object)
                {
                    Objects.RemoveAt(i);
                    return;
                }
        }

        public int Count
        {
            get { return Objects.Count; }
        }

        /// <summary>
        /// Because entries are sorted, the first clickable entry whose checker accepts the point is
        /// the highest-priority hit; _depth skips that many leading entries to reach objects
        /// underneath.
        /// </summary>
        public IMapObject GetObject(Vector3 _point, int _depth = 0)
        {
            for (int i = _depth; i < Objects.Count; i++)
            {
                NodeElement el = Objects[i];
                if (el == null || el.Object == null)
                    Objects.RemoveAt(i);
                else if (!el.Object.IsClickable)
                    continue;
                else if (el.CollisionChecker == null || el.CollisionChecker(_point))
                    return el.Object;
            }

            return null;
        }

        /// <summary>
        /// Same filter as GetObject, but collects every hit in priority order.
        /// </summary>
        public List<IMapObject> GetObjects(Vector3 _point, int _depth = 0)
        {
            List<IMapObject> _result = new List<IMapObject>(Objects.Count);
            for (int i = _depth; i < Objects.Count; i++)
            {
                NodeElement el = Objects[i];
                if (el == null || el.Object == null)
                    Objects.RemoveAt(i);
                else if (!el.Object.IsClickable)
                    continue;
                else if (el.CollisionChecker == null || el.CollisionChecker(_point))
                    _result.Add(el.Object);
            }

            return _result;
        }
    }
    
    private int mapWidth;
    private int mapHeight;
    /// <summary>
    /// Default bounds, used until RefreshBounds finds a grid graph.
    /// </summary>
    private Bounds sceneBounds = new Bounds(new Vector3(0.5f, 0f, 0.5f), Vector3.one * 100f);
    private readonly Vector3 HalfGrid = new Vector3(0.5f, 0f, 0.5f);

    private Node[,] mapGrid;
    /// <summary>
    /// One list entry per add, including repeats, so removal can undo each one.
    /// </summary>
    private Dictionary<IMapObject, List<Node>> nodeLinks = new Dictionary<IMapObject,List<Node>>();

    private float heightPerCell;
    private float cameraXKoef;
    /// <summary>
    /// Unit vector along (-1,0,-1): the ground direction in which tall objects extend their
    /// clickable area.
    /// </summary>
    private static readonly Vector3 AwayVector;

    /// <summary>
    /// Both handlers go through Instance, so Awake must have run before either event is raised.
    /// </summary>
    static MapSimple()
    {
        var dir = new Vector3(-1, 0, -1);
        AwayVector = dir.normalized;
        Map.OnApplyNavArea += _o => { Instance.ObjectPut(_o); };
        MapObject.OnRemove += _o => { Instance.ObjectRemove(_o); };
    }

    public static MapSimple Instance
    {
        get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Cells outside the grid give null; inside, a missing cell is created only when _createOnNull
    /// is true.
    /// </summary>
    private Node this[int _x, int _y, bool _createOnNull = false]
    {
        get
        {
            if (_x < 0 || _y < 0 || _x >= mapWidth || _y >= mapHeight)
                return null;
            Node _result = mapGrid[_x, _y];
            if (_result == null && _createOnNull)
            {
                _result = new Node();
                mapGrid[_x, _y] = _result;
            }
            return _result;
        }
    }
    private Node this[Point _point, bool _createOnNull = false] { get { return this[_point.X, _point.Y, _createOnNull]; } }

    /// <summary>
    /// RefreshBounds must run before the allocation so the grid matches the graph; with no graph
    /// the size stays zero and every lookup returns null. At a 45-degree pitch cameraXKoef is
    /// tan(45°) = 1 and heightPerCell is about 1.414.
    /// </summary>
    private void Start ()
    {
        RefreshBounds();
	    mapGrid = new Node[mapWidth, mapHeight];

        var angle = GameCamera.instance.transform.rotation.eulerAngles.x/ 180 * Mathf.PI;
        cameraXKoef = Mathf.Sin(angle) / Mathf.Cos(angle);
        heightPerCell = Mathf.Sqrt(2) * cameraXKoef; // sqrt(1*1+1*1)*camK
    }

    /// <summary>
    /// One cell per graph node, with the centre shifted by half a cell: a graph 10 wide centred at
    /// x 0 gives min.x = -5.5.
    /// </summary>
    private void RefreshBounds()
    {
        if (AstarPath.active == null
            || AstarPath.active.astarData == null
            || AstarPath.active.astarData.gridGraph == null)
            return;
        GridGraph _grid = AstarPath.active.astarData.gridGraph;
        sceneBounds = new Bounds
        {
            extents = new Vector3(_grid.Width * 0.5f, 1, _grid.Depth * 0.5f),
            center = _grid.center - HalfGrid,
        };
        mapWidth = _grid.Width;
        mapHeight = _grid.Depth;
    }

    /// <summary>
    /// Null when the position lies outside the grid or its cell was never created.
    /// </summary>
    public IMapObject GetObject(Vector3 _position, int _depth = 0)
    {
        Point point = World2Map(_position);
        Node node = this[point.X, point.Y];
        return node == null
            ? null
            : node.GetObject(_position, _depth);
    }

    public List<IMapObject> GetObjects(Vector3 _position, int _depth = 0)
    {
        Point point = World2Map(_position);
        Node node = this[point.X, point.Y];
        return node == null
            ? new List<IMapObject>(0)
            : node.GetObjects(_position, _depth);
    }

    private float Sqr(float _value)
    {
        return _value * _value;
    }

    /// <summary>
    /// Skips dynamic objects; records every touched cell in the object's link list.
    /// </summary>
    public void ObjectAdd(IMapObject _object, int _baseDepth = 0)
    {
        if (_object == null || _object.IsDynamic)
            return;
        
        List<Node> nodeList = nodeLinks.GetOrNew(_object);
        Vector3 position = _object.transform.position;
        // Just under half size, so a size-1 object at a cell centre stays in one cell: 5 ± 0.495
        // rounds to 5 on both sides, while 5.5 would round to 6.
        Vector3 floatHSize = (_object.Size*0.495f).SetY(0f);
        // Ground length of the object's height along AwayVector: Size.y divided by the pitch
        // tangent.
        float heightTrans = _object.Size.y / cameraXKoef;
        // Projects the query point onto a segment running from the object's position along
        // AwayVector, clamped to heightTrans, and hits when the point lies within the half-size
        // box around that projection.
        Func<Vector3, bool> collisionCheck = (_vector3) =>
        {
            var v = position + AwayVector*Mathf.Clamp(Vector3.Dot(_vector3 - position, AwayVector), 0, heightTrans);
            if (Mathf.Abs(v.x - _vector3.x) > floatHSize.x)
                return false;
            if (Mathf.Abs(v.z - _vector3.z) > floatHSize.z)
                return false;
            return true;
        };

        Point nodeCoordLowLeft = World2Map((position - floatHSize));
        Point nodeCoordHighRight  = World2Map((position + floatHSize));

        int i, j;
        // Footprint cells get the base priority and no checker, so any point in them hits.
        for (i = nodeCoordHighRight.X; i >= nodeCoordLowLeft.X; i--)
            for (j = nodeCoordHighRight.Y; j >= nodeCoordLowLeft.Y; j--)
            {
                SetNode(i, j, _object, nodeList, _baseDepth);
            }

        // C# % keeps the dividend's sign: sizes 1 and 2 give 0, 0.5 gives 0.5, 1.5 gives -0.5
        // (squared 0.25).
        var b = 0.5f;
        var c = (1 - _object.Size.x) % 1;
        var a = (1 - _object.Size.z) % 1;
        float coeff = b * Mathf.Sqrt(Sqr(c) + Sqr(a)) * cameraXKoef;

        // Number of diagonal layers: for size (1,2,1) at koef 1, coeff is 0 and 2 / 1.414 rounds
        // up to 2.
        int heightIn64 = Mathf.CeilToInt((_object.Size.y - coeff) / heightPerCell);
        if (heightIn64 <= 0)
            return;
        // Layer k adds an L-shaped band along the low x and low z edges, shifted by -k in both
        // axes, at priority base+k, so it outranks the footprint. For a single cell (5,5) the
        // loops are empty; k=1 adds (5,4), (4,5), (4,4) and k=2 adds (4,3), (3,4), (3,3).
        for (int k = 1; k <= heightIn64; k++)
        {
            var priority = _baseDepth + k;
            // The far corner cell is only checked on the last layer; on earlier layers it accepts
            // any point.
            var collisionCheck2 = heightIn64 - k == 0 ? collisionCheck : null;
            for (i = nodeCoordHighRight.X; i > nodeCoordLowLeft.X; i--)
                SetNode(i - k, nodeCoordLowLeft.Y - k, _object, nodeList, priority, collisionCheck);
            for (j = nodeCoordHighRight.Y; j > nodeCoordLowLeft.Y; j--)
                SetNode(nodeCoordLowLeft.X - k, j - k, _object, nodeList, priority, collisionCheck);
            SetNode(nodeCoordHighRight.X + 1 - k, nodeCoordLowLeft.Y - k, _object, nodeList, priority, collisionCheck);
            SetNode(nodeCoordLowLeft.X - k, nodeCoordHighRight.Y + 1 - k, _object, nodeList, priority, collisionCheck);
            SetNode(nodeCoordLowLeft.X - k, nodeCoordLowLeft.Y - k, _object, nodeList, priority, collisionCheck2);
        }
    }

    /// <summary>
    /// Puts the object in the single cell at _position with no checker and without the IsDynamic
    /// test.
    /// </summary>
    public void ObjectAdd(IMapObject _object, Vector3 _position, int _depth = 0)
    {
        if (_object == null)
            return;
        
        Point createdNode = World2Map(_position);
        List<Node> nodeList = nodeLinks.GetOrNew(_object);
        SetNode(createdNode.X, createdNode.Y, _object, nodeList, _depth);
    }

    /// <summary>
    /// Takes the object out of every cell it was linked to, then places it again from its current
    /// transform.
    /// </summary>
    public void ObjectPut(IMapObject _object, int _baseDepth = 0)
    {
        if (_object == null)
            return;

        List<Node> nodeList = nodeLinks.GetOrNew(_object);
        foreach (var node in nodeList)
            node.Remove(_object);
        ObjectAdd(_object, _baseDepth);
    }

    public void ObjectPut(IMapObject _object, Vector3 _position, int _depth = 0)
    {
        if (_object == null)
            return;

        var nodeList = nodeLinks.GetOrNew(_object);
        foreach (var node in nodeList)
            node.Remove(_object);
        ObjectAdd(_object, _position, _depth);
    }

    /// <summary>
    /// Cells outside the grid are skipped and not recorded.
    /// </summary>
    private void SetNode(int _x, int _y, IMapObject _object, List<Node> _nodeList, int _priority = 0,
        Func<Vector3, bool> _collistionCheck = null)
    {
        var node = this[_x, _y, true];
        if (node == null)
            return;

        node.Add(_object, _priority, _collistionCheck);
        _nodeList.Add(node);
    }

    /// <summary>
    /// Removes one entry per recorded link, then forgets the object.
    /// </summary>
    public void ObjectRemove(IMapObject _object)
    {
        if (_object == null)
            return;

        List<Node> _nodeList = nodeLinks.GetOrDefault(_object);
        if (_nodeList != null)
        {
            foreach (var _node in _nodeList)
            {
                _node.Remove(_object);
            }
            nodeLinks.Remove(_object);
        }
    }

    /// <summary>
    /// Assigns the index to every cell in the inclusive range the bounds cover, creating cells as
    /// needed.
    /// </summary>
    public void AreaSet(Bounds _bounds, int _index)
    {
        Point pointMin = World2Map(_bounds.min);
        Point pointMax = World2Map(_bounds.max);
        for (int i = pointMax.X; i >= pointMin.X; i--)
            for (int j = pointMax.Y; j >= pointMin.Y; j--)
                SetArea(i, j, _index);
    }

    /// <summary>
    /// -1 for positions outside the grid or in cells that never got an area.
    /// </summary>
    public int AreaGet(Vector3 _position)
    {
        Node node = this[World2Map(_position)];
        return node == null
            ? -1
            : node.AreaIndex;
    }

    private void SetArea(int _x, int _y, int _index)
    {
        Node _node = this[_x, _y, true];
        if (_node == null)
            return;
        _node.AreaIndex = _index;
    }

    /// <summary>
    /// With min.x = -5.5, x = -5.2 gives 0.3 and rounds to cell 0; Mathf.RoundToInt rounds an exact
    /// .5 to the even integer.
    /// </summary>
    private Point World2Map(Vector3 _point)
    {
        return new Point(
            Mathf.RoundToInt(_point.x - sceneBounds.min.x),
            Mathf.RoundToInt(_point.z - sceneBounds.min.z)
            );
    }

    /// <summary>
    /// Returns the point that World2Map maps exactly onto the cell, at height zero.
    /// </summary>
    private Vector3 Map2World(Point _point)
    {
        Vector3 min = sceneBounds.min;
        return new Vector3(
            min.x + _point.X,
            0f,
            sceneBounds.min.z + _point.Y
            );
    }

    /// <summary>
    /// Refreshes bounds on each draw so the drawn grid follows the graph, and shifts the lines
    /// against the main camera's forward direction.
    /// </summary>
    private void OnDrawGizmos()
    {
        RefreshBounds();
        Vector3 camera_vector = -Camera.main.transform.forward + HalfGrid;
        Gizmos.color = new Color(1f,1f,1f,.3f);
        for (float i = sceneBounds.min.x; i <= sceneBounds.max.x; i++)
            Gizmos.DrawLine(new Vector3(i, 0f, sceneBounds.min.z) + camera_vector, new Vector3(i, 0f, sceneBounds.max.z) + camera_vector);
        for (float i = sceneBounds.min.z; i <= sceneBounds.max.z; i++)
            Gizmos.DrawLine(new Vector3(sceneBounds.min.x, 0f, i) + camera_vector, new Vector3(sceneBounds.max.x, 0f, i) + camera_vector);
    }
}
