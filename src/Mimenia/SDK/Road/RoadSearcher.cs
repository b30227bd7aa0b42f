/*
 * Finds a route across a grid of road cells from a start point to the fixed EndPoint with an
 * A*-style search. FindPath keeps an open list ordered by total cost and expands the cheapest node
 * through GetNeibours, which builds the four side neighbours that pass IsAvailible. On reaching
 * EndPoint it walks the CameFrom chain with GetPathForNode. Road supplies the cell sizes and is
 * passed to every generated RoadPoint; EndPoint is the target of the Manhattan-distance estimate.
 */
using System;
using Mimenia.SDK;
using Pathfinding;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Road
{
    public class RoadSearcher
    {
        public RoadSearcher(RoadBase road, RoadPoint endPoint)
        {
            Road = road;
            EndPoint = endPoint;
        }
        public RoadBase Road { get; set; }
        public RoadPoint EndPoint { get; set; }

        /// <summary>
        /// Builds candidate nodes one cell right, left, down and up of roadNode; diagonals are not
        /// considered. Each step adds Road.CellWidth to the start cost, vertical steps included.
        /// The estimate is the Manhattan distance to EndPoint: with cell size 1, at (2,0) and
        /// EndPoint (5,4), the right neighbour (3,0) gets LengthToEnd 2 + 4 = 6.
        /// </summary>
        List<RoadNode> GetNeibours(RoadNode roadNode)
        {
            List<RoadNode> neibours = new List<RoadNode>();

            var points = new RoadPoint[4];

            points[0] = new RoadPoint(roadNode.RoadPoint.Point + new Vector2(Road.CellWidth, 0), Road);
            points[1] = new RoadPoint(roadNode.RoadPoint.Point + new Vector2(-Road.CellWidth, 0), Road);
            points[2] = new RoadPoint(roadNode.RoadPoint.Point + new Vector2(0, -Road.CellHeight), Road);
            points[3] = new RoadPoint(roadNode.RoadPoint.Point + new Vector2(0, Road.CellHeight), Road);

            foreach (var point in points)
            {
                
                // Cells failing IsAvailible never enter the search, so the route cannot pass
                // through them.
                if (point.IsAvailible())
                {
                    RoadNode element = new RoadNode()
                    {
                        
                        RoadPoint = point,
                        CameFrom = roadNode,
                        LengthFromStart = roadNode.LengthFromStart + Road.CellWidth,
                        LengthToEnd = Math.Abs(EndPoint.Point.x - point.Point.x) + Math.Abs(EndPoint.Point.y - point.Point.y)
                    };                    
                    neibours.Add(element);
                }
            }

            return neibours;
        }

        /// <summary>
        /// Returns the points from EndPoint back to startPoint, goal first. It returns an empty
        /// list when the open list runs out or the closed-node cap is hit.
        /// </summary>
        public List<RoadPoint> FindPath(RoadPoint startPoint)
        {
            List<RoadNode> openNodes = new List<RoadNode>();
            List<RoadNode> closedNodes = new List<RoadNode>();

            RoadNode startNode = new RoadNode()
            {
                RoadPoint = startPoint,
                CameFrom = null,
                LengthFromStart = 0,
                LengthToEnd = Math.Abs(startPoint.Point.x - EndPoint.Point.x) + Math.Abs(startPoint.Point.y - EndPoint.Point.y)
            };

            openNodes.Add(startNode);
                       

            while (openNodes.Count > 0)
            {
                // Bubble sort by FullLength, so the cheapest node lands at index 0; the whole open
                // list is re-sorted on every iteration.
                for (int i = 0; i < openNodes.Count - 1; i++)
                {
                    for (int j = 0; j < openNodes.Count - i-1; j++)
                    {
                        if (openNodes[j].FullLength > openNodes[j + 1].FullLength)
                        {
                            var t = openNodes[j];
                            openNodes[j] = openNodes[j + 1];
                            openNodes[j + 1] = t;
                        }
                    }
                }

                var bestNode = openNodes.First();              

                // The goal is tested when a node is taken as cheapest, not when it is generated.
                if (bestNode.RoadPoint.Point == EndPoint.Point)
                {                   
                    return GetPathForNode(bestNode);
                }

                openNodes.Remove(bestNode);
                closedNodes.Add(bestNode);

                // After 101 closed nodes the search gives up with an empty list, the same result
                // as when no route exists.
                if (closedNodes.Count > 100)
                {
                    Debug.Log("too long way for me");
                    return new List<RoadPoint>();
                }

                foreach (var neiNode in GetNeibours(bestNode))
                {

                    bool isClosed = false;

                    // Nodes are separate objects per visit, so cells are matched by position
                    // rather than by reference.
                    foreach (var closedNode in closedNodes)
                    {
                        if (closedNode.RoadPoint.Point == neiNode.RoadPoint.Point)
                        {
                            isClosed = true;
                            break;
                        }
                    }

                    if (!isClosed)
                    {
                        RoadNode foundNode = null;
                        // For a cell already open, the existing node is kept. Only its parent and
                        // start cost are lowered if this route is shorter; its estimate stays
                        // unchanged.
                        foreach (var openNode in openNodes)
                        {
                            if (openNode.RoadPoint.Point == neiNode.RoadPoint.Point)
                            {
                                foundNode = openNode;
                            }
                        }

                        if (foundNode == null)
                        {
                            openNodes.Add(neiNode);
                        }
                        else
                        {
                            if (foundNode.LengthFromStart > neiNode.LengthFromStart)
                            {
                                foundNode.CameFrom = bestNode;
                                foundNode.LengthFromStart = neiNode.LengthFromStart;
                            }
                        }
                    }
                }

            }
            return new List<RoadPoint>();
        }

        /// <summary>
        /// Follows CameFrom links until the start node, whose CameFrom is null, so both ends are
        /// included.
        /// </summary>
        List<RoadPoint> GetPathForNode(RoadNode roadNode)
        {
            List<RoadPoint> roadPoints = new List<RoadPoint>();

            var point = roadNode;
            while (point!=null)
            {
                roadPoints.Add(point.RoadPoint);
                point = point.CameFrom;
            }
            return roadPoints;
        }

        /// <summary>
        /// Search record for one cell; FullLength, the cost so far plus the estimate, is FindPath's
        /// sort key.
        /// </summary>
        class RoadNode
        {
            public RoadPoint RoadPoint { get; set; }
            public float LengthFromStart { get; set; }            
            public RoadNode CameFrom { get; set; }
            public float LengthToEnd { get; set; }
            public float FullLength { get { return LengthFromStart + LengthToEnd; } }
        }
    }
}
