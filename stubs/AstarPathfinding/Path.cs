// Stand-in for the A* Pathfinding Project: Path, the result of a Seeker's search.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public class Path
	{
		/// <summary>The route as points from start to end; empty when no route was found. Modifiers may replace it.</summary>
		public List<Vector3> vectorPath;
	}

	public delegate void OnPathDelegate(Path p);
}
