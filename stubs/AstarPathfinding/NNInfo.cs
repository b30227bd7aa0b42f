// Stand-in for the A* Pathfinding Project: NNInfo, the answer of a nearest-node query.
namespace Pathfinding
{
	public struct NNInfo
	{
		public GraphNode node;

		internal NNInfo(GraphNode _node)
		{
			node = _node;
		}
	}
}
