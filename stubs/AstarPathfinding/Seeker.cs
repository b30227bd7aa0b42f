// Stand-in for the A* Pathfinding Project: Seeker, the component that asks for paths.
// StartPath runs an A* search on the active grid graph at once, from the node nearest the start
// to the node nearest the end (both among the nodes it may enter), then runs the registered
// modifiers; the callback gets the path in the Seeker's next Update, as with the real, asynchronous
// pathfinder. A node may be entered when it is Walkable and its Tag is in traversableTags; entering
// costs the step length (1000 a unit) plus the node's Penalty plus tagPenalties[Tag]. Diagonal steps
// (graphs with eight neighbours) need both straight neighbours beside them to be enterable.
// The path runs from the start point to the end point, each kept within its node's cell, through
// the centres of the nodes between; when no route exists, vectorPath is empty and modifiers don't run.
using System.Collections.Generic;
using Pathfinding.Util;
using UnityEngine;

namespace Pathfinding
{
	public class Seeker : MonoBehaviour
	{
		/// <summary>Bit n set: nodes with tag n may be entered.</summary>
		public int traversableTags = -1;

		/// <summary>Extra cost of entering a node, by its tag.</summary>
		public int[] tagPenalties = new int[32];

		private readonly List<MonoModifier> modifiers = new List<MonoModifier>();
		private readonly Queue<KeyValuePair<Path, OnPathDelegate>> finished = new Queue<KeyValuePair<Path, OnPathDelegate>>();

		public void RegisterModifier(MonoModifier modifier)
		{
			if (!modifiers.Contains(modifier)) modifiers.Add(modifier);
		}

		/// <summary>Gives back the last path for reuse; paths aren't pooled here, so there is nothing to give back.</summary>
		public void ReleaseClaimedPath()
		{
		}

		public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback)
		{
			var path = new Path { vectorPath = ListPool<Vector3>.Claim() };
			GridGraph graph = AstarPath.active != null && AstarPath.active.astarData != null ? AstarPath.active.astarData.gridGraph : null;
			List<GridNode> nodes = graph != null && graph.nodes != null ? Search(graph, start, end) : null;
			if (nodes != null)
			{
				for (int i = 0; i < nodes.Count; i++)
				{
					path.vectorPath.Add((Vector3)nodes[i].position);
				}
				if (nodes.Count == 1) path.vectorPath.Add(path.vectorPath[0]);
				path.vectorPath[0] = WithinCell(graph, nodes[0], start);
				path.vectorPath[path.vectorPath.Count - 1] = WithinCell(graph, nodes[nodes.Count - 1], end);

				ModifierData source = ModifierData.All;
				foreach (var modifier in modifiers)
				{
					if (modifier == null) continue;
					modifier.Apply(path, source);
					source = modifier.output;
				}
			}
			finished.Enqueue(new KeyValuePair<Path, OnPathDelegate>(path, callback));
			return path;
		}

		private void Update()
		{
			int count = finished.Count;
			while (count-- > 0)
			{
				var done = finished.Dequeue();
				if (done.Value != null) done.Value(done.Key);
			}
		}

		/// <summary>The point moved into the node's cell (x and z), at the node's height.</summary>
		private static Vector3 WithinCell(GridGraph graph, GridNode node, Vector3 point)
		{
			Vector3 c = (Vector3)node.position;
			float half = graph.nodeSize * 0.5f;
			return new Vector3(Mathf.Clamp(point.x, c.x - half, c.x + half), c.y, Mathf.Clamp(point.z, c.z - half, c.z + half));
		}

		private bool CanEnter(GridNode node)
		{
			return node.Walkable && node.Tag < 32 && ((traversableTags >> (int)node.Tag) & 1) != 0;
		}

		private int EnterCost(GridNode node)
		{
			int tagPenalty = tagPenalties != null && node.Tag < tagPenalties.Length ? tagPenalties[node.Tag] : 0;
			return (int)node.Penalty + tagPenalty;
		}

		/// <summary>The nodes of the cheapest route, start first; null when there is none.</summary>
		private List<GridNode> Search(GridGraph graph, Vector3 startPoint, Vector3 endPoint)
		{
			GridNode start = graph.GetNearest(startPoint, CanEnter);
			GridNode end = graph.GetNearest(endPoint, CanEnter);
			if (start == null || end == null) return null;

			int straight = Mathf.Max(1, Mathf.RoundToInt(graph.nodeSize * Int3.Precision));
			int diagonal = Mathf.RoundToInt(straight * 1.41421356f);
			int directions = graph.neighbours == NumNeighbours.Eight ? 8 : 4;
			int endX = end.XCoordinateInGrid, endZ = end.ZCoordinateInGrid;

			int count = graph.nodes.Length;
			var cost = new long[count];
			var from = new int[count];
			var closed = new bool[count];
			for (int i = 0; i < count; i++) cost[i] = long.MaxValue;

			var open = new PriorityQueue<int, long>();
			cost[start.NodeInGridIndex] = 0;
			from[start.NodeInGridIndex] = -1;
			open.Enqueue(start.NodeInGridIndex, 0);

			while (open.Count > 0)
			{
				int current = open.Dequeue();
				if (closed[current]) continue;
				closed[current] = true;
				if (current == end.NodeInGridIndex) break;

				int x = current % graph.width, z = current / graph.width;
				for (int dir = 0; dir < directions; dir++)
				{
					GridNode next = graph.GetNode(x + graph.neighbourXOffsets[dir], z + graph.neighbourZOffsets[dir]);
					if (next == null || closed[next.NodeInGridIndex] || !CanEnter(next)) continue;
					if (dir >= 4)
					{
						GridNode sideX = graph.GetNode(x + graph.neighbourXOffsets[dir], z);
						GridNode sideZ = graph.GetNode(x, z + graph.neighbourZOffsets[dir]);
						if (sideX == null || sideZ == null || !CanEnter(sideX) || !CanEnter(sideZ)) continue;
					}
					long nextCost = cost[current] + (dir < 4 ? straight : diagonal) + EnterCost(next);
					int index = next.NodeInGridIndex;
					if (nextCost >= cost[index]) continue;
					cost[index] = nextCost;
					from[index] = current;
					open.Enqueue(index, nextCost + Heuristic(index % graph.width - endX, index / graph.width - endZ, directions, straight, diagonal));
				}
			}

			if (!closed[end.NodeInGridIndex]) return null;
			var route = new List<GridNode>();
			for (int i = end.NodeInGridIndex; i != -1; i = from[i])
			{
				route.Add(graph.nodes[i]);
			}
			route.Reverse();
			return route;
		}

		/// <summary>A lower bound of the cost to the end: straight steps only, or straight and diagonal ones.</summary>
		private static long Heuristic(int dx, int dz, int directions, int straight, int diagonal)
		{
			dx = Mathf.Abs(dx);
			dz = Mathf.Abs(dz);
			if (directions == 4) return (long)(dx + dz) * straight;
			int diagonalSteps = Mathf.Min(dx, dz);
			return (long)diagonalSteps * diagonal + (long)(dx + dz - 2 * diagonalSteps) * straight;
		}
	}
}
