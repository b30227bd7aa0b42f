// Stand-in for the A* Pathfinding Project: GraphNode, a node of a graph.
// Partial: the members this project added to nodes are the game's own code (src/Pathfinding/GraphNode.cs),
// which is why the A* stand-in is compiled into the game's assembly.
namespace Pathfinding
{
	public abstract partial class GraphNode
	{
		/// <summary>The node's centre in millimetres.</summary>
		public Int3 position;

		public bool Walkable { get; set; } = true;

		/// <summary>A tag 0..31; a Seeker's traversableTags and tagPenalties refer to it.</summary>
		public uint Tag { get; set; }

		/// <summary>Extra cost of entering the node (1000 is one unit of distance).</summary>
		public uint Penalty { get; set; }

		/// <summary>Index of the node among all nodes of the pathfinder's graphs.</summary>
		public int NodeIndex { get; internal set; }
	}
}
