// Stand-in for the A* Pathfinding Project: ModifierData, what a path modifier reads and writes.
using System;

namespace Pathfinding
{
	[Flags]
	public enum ModifierData
	{
		VectorPath = 1,
		StrictVectorPath = 2,
		All = ~0
	}
}
