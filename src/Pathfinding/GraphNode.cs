using System.Collections.Generic;
using Mimenia.SDK.Fences;

namespace Pathfinding
{
    /// <summary>
    /// What the game adds to the pathfinding nodes (the rest of GraphNode is the A* Pathfinding
    /// Project's, stubs/AstarPathfinding/GraphNode.cs): the map object standing on the node, the
    /// objects whose safety border covers it, and the game area it belongs to.
    /// </summary>
    public abstract partial class GraphNode
    {
        /// <summary>The object that occupies the node, set by Map.ApplyNavArea.</summary>
        public MapObject mapObject;

        /// <summary>Objects whose one-node safety ring contains this node; null when there are none.</summary>
        public List<MapObject> SafetyZones;

        /// <summary>Index of the game Area the node lies in, -1 outside every area.</summary>
        public int area = -1;

        /// <summary>The first object whose safety ring contains this node, or null.</summary>
        public MapObject GetMapObjectBySafetyNode()
        {
            return SafetyZones != null && SafetyZones.Count > 0 ? SafetyZones[0] : null;
        }

        /// <summary>The grid node one step away in that direction, or null at the edge of the grid.</summary>
        public GraphNode GetNeighboor(Direction _direction)
        {
            var gridNode = this as GridNode;
            if (gridNode == null) return null;

            int neighbour;
            switch (_direction)
            {
                case Direction.UP: neighbour = 0; break;
                case Direction.LEFT: neighbour = 1; break;
                case Direction.DOWN: neighbour = 2; break;
                default: neighbour = 3; break;
            }
            var graph = gridNode.graph;
            return graph.GetNode(gridNode.XCoordinateInGrid + graph.neighbourXOffsets[neighbour], gridNode.ZCoordinateInGrid + graph.neighbourZOffsets[neighbour]);
        }
    }
}
