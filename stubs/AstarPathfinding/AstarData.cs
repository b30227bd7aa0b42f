// Stand-in for the A* Pathfinding Project: AstarData, the graphs an AstarPath holds.
// The graphs come from their serialized settings; Awake points gridGraph at the first one.
using System;

namespace Pathfinding
{
	[Serializable]
	public class AstarData
	{
		public GridGraph[] graphs;

		[NonSerialized]
		public GridGraph gridGraph;

		public void Awake()
		{
			gridGraph = graphs != null && graphs.Length > 0 ? graphs[0] : null;
		}
	}
}
