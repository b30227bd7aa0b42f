// Stand-in for the A* Pathfinding Project: AstarMath, the math helpers the game calls.
using UnityEngine;

namespace Pathfinding
{
	public static class AstarMath
	{
		/// <summary>Point t (0..1) of the cubic Bezier curve from p0 to p3 with handles p1 (leaving p0) and p2 (arriving at p3).</summary>
		public static Vector3 CubicBezier(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
		{
			float u = 1f - t;
			return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
		}
	}
}
