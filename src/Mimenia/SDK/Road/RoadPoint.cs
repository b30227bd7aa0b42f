/*
 * Represents one road cell by its position relative to the owning road's transform, and links it
 * to the A* grid nodes it covers. The Vector3 constructor snaps a world position to the nearest
 * cell centre, while the Vector2 constructor takes a local position as it is. Node queries through
 * GetPointNodes drive the availability test and the overlap checks. All positions and sizes come
 * from Road, so Road must be set before any member is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using UnityEngine;

namespace Mimenia.SDK.Road
{
    [Serializable]
    public class RoadPoint
    {
        public RoadBase      Road { get; set; }
        public Vector2 Point;

        public bool IsCross;
        /// <summary>
        /// When true, RoadBase.GetLine leaves this cell out of deletable runs.
        /// </summary>
        public bool NotDeleted;
        public RoadPointType Type;

        /// <summary>
        /// Snaps each axis to the road origin plus a whole number of cells, stepping away from the
        /// origin until the point is within half a cell; an exact half-cell distance stops on the
        /// side nearer the origin. Example: origin x 0, CellWidth 2, world x 3.1: i goes 0, 1, 2
        /// and stops at 4, since |3.1 - 4| = 0.9 is not above 1. A world x of 3.0 stops at 2.
        /// </summary>
        public RoadPoint(Vector3 worldPoint, RoadBase road)
        {
            Road = road;
            var point = Road.transform.localPosition.xz();
            var temp = Road.CellWidth;
            var worldPoint2D = worldPoint.xz();
            // A value already on the grid skips the search.
            if ((worldPoint2D.x - point.x)%temp != 0)
            {
                int i = 0;
                while (Math.Abs((worldPoint2D.x) - (point.x + i*temp)) > Road.CellWidth/2f)
                {
                    if (point.x < worldPoint2D.x)
                    {
                        i++;
                    }
                    else
                    {
                        i--;
                    }
                }

                worldPoint2D.x = point.x + i*temp;
            }

            temp = Road.CellHeight;
            if ((worldPoint2D.y - point.y)%temp != 0)
            {
                var i = 0;
                while (Math.Abs((worldPoint2D.y) - (point.y + i*temp)) > Road.CellHeight/2f)
                {
                    if (point.y < worldPoint2D.y)
                    {
                        i++;
                    }
                    else
                    {
                        i--;
                    }
                }

                worldPoint2D.y=point.y + i*temp;
            }

            // The position is stored relative to the road and rounded to one decimal, so float
            // error from the steps does not shift it.
            Point = new Vector2((float) Math.Round(worldPoint2D.x - point.x,1), (float) Math.Round((worldPoint2D.y - point.y),1));
        }

        public RoadPoint(Vector2 point, RoadBase road)
        {
            Road = road;

            Point = point;
        }

        /// <summary>
        /// Local Point shifted by the road's localPosition, with Point.y placed on z.
        /// </summary>
        public Vector2 PointToWorld
        {
            get
            {
                var loc = Road.transform.localPosition;
                return new Vector2(loc.x + Point.x, Road.transform.localPosition.z + Point.y);
            }
        }

        public Vector3 PointToWorld3D {
            get {
                var loc = Road.transform.localPosition;
                return new Vector3(loc.x + Point.x, 0, Road.transform.localPosition.z + Point.y);
            }
            // Inverse of the getter; the world y is dropped.
            set {
                Point = new Vector2(value.x - Road.transform.localPosition.x, value.z - Road.transform.localPosition.z);
            }
        }

        /// <summary>
        /// Returns false if any covered node meets one of these cases: it is untagged while holding
        /// a map object or lying in area -1; it is not walkable; it lies in area -1 while this cell
        /// has no road neighbour; or its area is locked. A cell with no nodes counts as available.
        /// </summary>
        public bool IsAvailible()
        {
            List<GraphNode> nodeList = GetPointNodes();
            bool result = true;
            foreach (GraphNode n in nodeList)
            {
                if ((n.Tag == 0u && (n.mapObject!=null || n.area==-1) ) || !n.Walkable || (!Road.HaveNeiberhoods(this) && n.area == -1) || !AreaManager.GetUnlocked(n.area))
                {
                    result = false;
                }
            }
            return result;
        }

        public Rect GetPointRect() {
            return new Rect(Point.x - Road.CellWidth / 2, Point.y - Road.CellHeight / 2, Road.CellWidth, Road.CellHeight);
        }

        public Rect GetPointWorldRect()
        {
            Vector2 ptw = PointToWorld;
            return new Rect(ptw.x - Road.CellWidth / 2, PointToWorld.y - Road.CellHeight / 2, Road.CellWidth, Road.CellHeight);
        }

        /// <summary>
        /// Queries the active A* grid graph for nodes inside a box centred on the cell, one cell
        /// wide, one cell deep and 1 high. A NullReferenceException, such as when no pathfinder is
        /// active, gives an empty list.
        /// </summary>
        public List<GraphNode> GetPointNodes()
        {
            try
            {
                var graph = AstarPath.active.astarData.gridGraph;
                var nodes = graph.GetNodesInArea(new Bounds(new Vector3(PointToWorld.x, 0, PointToWorld.y), new Vector3(Road.CellWidth, 1, Road.CellHeight)));
                return nodes;
            }  catch (NullReferenceException)
            {
                return new List<GraphNode>();
            }
        }

        /// <summary>
        /// True if any node under roadPoint is also under this cell; false when roadPoint covers no
        /// nodes.
        /// </summary>
        public bool NodesContainPoint(RoadPoint roadPoint)
        {
            if (roadPoint.GetPointNodes().Count == 0)
            {
                return false;
            }
            foreach (var node in roadPoint.GetPointNodes())
            {
                if (GetPointNodes().Contains(node))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Stricter than the other overload: true only if every node under the given local point is
        /// also under this cell, and true as well when that point covers none.
        /// </summary>
        public bool NodesContainPoint(Vector2 point, RoadBase road)
        {
            RoadPoint roadPoint = new RoadPoint(point, road);

            foreach (var node in roadPoint.GetPointNodes())
            {
                if (!GetPointNodes().Contains(node))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
