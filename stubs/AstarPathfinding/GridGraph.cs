// Stand-in for the A* Pathfinding Project: GridGraph, a flat grid of width x depth square nodes
// on the XZ plane, centred on `center`, `nodeSize` apart. Scan builds the nodes (all walkable);
// neighbour i of a node is at (x + neighbourXOffsets[i], z + neighbourZOffsets[i]):
// 0 = -z, 1 = +x, 2 = +z, 3 = -x, then the diagonals 4..7.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	/// <summary>Which neighbours a grid node is connected to: the 4 straight ones or all 8.</summary>
	public enum NumNeighbours
	{
		Four,
		Eight
	}

	[Serializable]
	public class GridGraph
	{
		public int width;
		public int depth;
		public float nodeSize = 1f;
		public Vector3 center;
		public NumNeighbours neighbours = NumNeighbours.Four;

		[NonSerialized]
		public GridNode[] nodes;

		[NonSerialized]
		public int[] neighbourXOffsets = { 0, 1, 0, -1, 1, 1, -1, -1 };

		[NonSerialized]
		public int[] neighbourZOffsets = { -1, 0, 1, 0, -1, 1, 1, -1 };

		/// <summary>Offsets in the nodes array, in the same order: neighbourXOffsets[i] + neighbourZOffsets[i] * width.</summary>
		[NonSerialized]
		public int[] neighbourOffsets;

		public int Width { get { return width; } }

		public int Depth { get { return depth; } }

		internal void Scan(int _firstNodeIndex)
		{
			neighbourOffsets = new int[neighbourXOffsets.Length];
			for (int i = 0; i < neighbourOffsets.Length; i++)
			{
				neighbourOffsets[i] = neighbourXOffsets[i] + neighbourZOffsets[i] * width;
			}

			nodes = new GridNode[width * depth];
			for (int z = 0; z < depth; z++)
			{
				for (int x = 0; x < width; x++)
				{
					int index = x + z * width;
					nodes[index] = new GridNode
					{
						graph = this,
						NodeInGridIndex = index,
						NodeIndex = _firstNodeIndex + index,
						position = Int3.FromWorld(NodeCenter(x, z)),
					};
				}
			}
		}

		/// <summary>The world point at the middle of cell (x, z).</summary>
		private Vector3 NodeCenter(int _x, int _z)
		{
			return new Vector3(
				center.x + (_x + 0.5f - width * 0.5f) * nodeSize,
				center.y,
				center.z + (_z + 0.5f - depth * 0.5f) * nodeSize);
		}

		/// <summary>The node at cell (x, z), or null outside the grid.</summary>
		internal GridNode GetNode(int _x, int _z)
		{
			if (nodes == null || _x < 0 || _z < 0 || _x >= width || _z >= depth) return null;
			return nodes[_x + _z * width];
		}

		/// <summary>Cell coordinate of a world coordinate along one axis (fractional, cell i spans [i, i + 1)).</summary>
		private float CellX(float _worldX)
		{
			return (_worldX - center.x) / nodeSize + width * 0.5f;
		}

		private float CellZ(float _worldZ)
		{
			return (_worldZ - center.z) / nodeSize + depth * 0.5f;
		}

		/// <summary>The node whose cell holds the point; a point off the grid gets the nearest edge node.</summary>
		public NNInfo GetNearest(Vector3 _position)
		{
			if (nodes == null || nodes.Length == 0) return new NNInfo(null);
			int x = Mathf.Clamp(Mathf.FloorToInt(CellX(_position.x)), 0, width - 1);
			int z = Mathf.Clamp(Mathf.FloorToInt(CellZ(_position.z)), 0, depth - 1);
			return new NNInfo(GetNode(x, z));
		}

		/// <summary>
		/// The node nearest to the point among those that pass the test: the one under the point if
		/// it passes, else the closest passing node of the whole grid; null if none passes.
		/// </summary>
		internal GridNode GetNearest(Vector3 _position, Func<GridNode, bool> _suitable)
		{
			var under = (GridNode)GetNearest(_position).node;
			if (under == null || _suitable(under)) return under;

			GridNode best = null;
			float bestDistance = float.MaxValue;
			foreach (var node in nodes)
			{
				if (!_suitable(node)) continue;
				Vector3 offset = (Vector3)node.position - _position;
				float distance = offset.x * offset.x + offset.z * offset.z;
				if (distance < bestDistance)
				{
					bestDistance = distance;
					best = node;
				}
			}
			return best;
		}

		/// <summary>
		/// The nodes whose centres lie inside the box (edges included; the grid is flat, so only x
		/// and z count), in order of x, and of z within one x.
		/// </summary>
		public List<GraphNode> GetNodesInArea(Bounds _bounds)
		{
			var result = new List<GraphNode>();
			if (nodes == null) return result;

			Vector3 min = _bounds.min;
			Vector3 max = _bounds.max;
			// Cell x holds centres at CellX = x + 0.5; a one-cell margin keeps rounding from losing edge nodes.
			int xMin = Mathf.Max(0, Mathf.FloorToInt(CellX(min.x) - 0.5f) - 1);
			int xMax = Mathf.Min(width - 1, Mathf.CeilToInt(CellX(max.x) - 0.5f) + 1);
			int zMin = Mathf.Max(0, Mathf.FloorToInt(CellZ(min.z) - 0.5f) - 1);
			int zMax = Mathf.Min(depth - 1, Mathf.CeilToInt(CellZ(max.z) - 0.5f) + 1);

			for (int x = xMin; x <= xMax; x++)
			{
				for (int z = zMin; z <= zMax; z++)
				{
					var node = nodes[x + z * width];
					Vector3 p = (Vector3)node.position;
					if (p.x >= min.x && p.x <= max.x && p.z >= min.z && p.z <= max.z)
					{
						result.Add(node);
					}
				}
			}
			return result;
		}
	}
}
