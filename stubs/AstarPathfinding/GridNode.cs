// Stand-in for the A* Pathfinding Project: GridNode, a cell of a GridGraph.
namespace Pathfinding
{
	public class GridNode : GraphNode
	{
		/// <summary>x + z * width in the graph's nodes array.</summary>
		public int NodeInGridIndex { get; internal set; }

		internal GridGraph graph;

		internal int XCoordinateInGrid { get { return NodeInGridIndex % graph.width; } }

		internal int ZCoordinateInGrid { get { return NodeInGridIndex / graph.width; } }
	}
}
